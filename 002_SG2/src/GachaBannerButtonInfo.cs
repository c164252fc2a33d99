/*
 * Holds the data behind one gacha banner button: texture id, layout offset, default resource path,
 * master gacha record and play count. BannerSlider reads these through its button interface.
 * SetGachaInfo must run before GetSpinData or GetMultiSpinCount, because both read _gachaData and
 * _gachaId. GetSpinData turns the record, the play count and the user's currency into the spin
 * count and free bonus for the button. It has separate paths for step-up, premium and friend-point
 * gachas.
 */
using SG2;
using UnityEngine;



public class GachaBannerButtonInfo : BannerSlider.IBannerButtonInfo
{
    protected string _textureResourceId;
    protected uint _gachaId;
    protected uint _playCount;
    protected Vector2 _offset;
    protected string _defaultResousePath;
    protected bool _defaultEnabled;
    protected IMasterGachaData _gachaData;
    protected UserProxy _userProxy;

    private GachaSpin _gachaSpin = null;





    /// <summary>
    /// Gacha id, gacha data and play count stay unset until SetGachaInfo is called. _defaultEnabled
    /// starts as true.
    /// </summary>
    public GachaBannerButtonInfo(string id, Vector2 offset, string defaultResourcePath)
    {
        this._textureResourceId = id;
        this._offset = offset;
        this._defaultResousePath = defaultResourcePath;
        this._defaultEnabled = true;
    }



    /// <summary>
    /// Backing store for OnDidPressButton. Its setter replaces the whole delegate rather than
    /// adding a handler.
    /// </summary>
    protected event BannerSlider.OnDidPressButtonHandler _onDidPressButton;


    public string TextureResourceId
    {
        get
        {
            return this._textureResourceId;
        }
    }


    public bool DefaultEnabled
    {
        get
        {
            return this._defaultEnabled;
        }
        set
        {
            this._defaultEnabled = value;
        }
    }


    public uint GachaId
    {
        get
        {
            return this._gachaId;
        }
    }



    public uint PlayCount
    {
        get
        {
            return this._playCount;
        }
        set
        {
            this._playCount = value;
        }
    }


    public Vector2 Offset
    {
        get
        {
            return this._offset;
        }
    }


    public string DefaultResousePath
    {
        get
        {
            return this._defaultResousePath;
        }
        set
        {
            this._defaultResousePath = value;
        }
    }


    public BannerSlider.OnDidPressButtonHandler OnDidPressButton
    {
        get
        {
            return this._onDidPressButton;
        }
        set
        {
            this._onDidPressButton = value;
        }
    }

    public IMasterGachaData GachaData
    {
        get
        {
            return this._gachaData;
        }
    }


    public void SetGachaInfo(uint gachaId, IMasterGachaData gachaData , uint playCount)
    {
        this._playCount = playCount;
        this._gachaData = gachaData;
        this._gachaId = gachaId;
    }


    /// <summary>
    /// A history lookup happens only for first-free gachas. After that, step-up gachas take their
    /// spin count straight from _playCount, and the other gachas go through the currency and bonus
    /// rules below.
    /// </summary>
    public GachaTopSpinData GetSpinData(UserProxy userProxy)
    {
        GachaTopSpinData data = new GachaTopSpinData();
        bool isFirstTime = false;
        bool isStepUpGacha = false;
        bool isPremium = false;

        isPremium = _gachaData.IsPremiumGacha;
        if(_gachaData.isFirstFree == true)
        {
            IUserGachaHistoryData historyData = GachaCommon.GetGachaHistoryData(_gachaId);
            if(historyData == null)
            {
                isFirstTime = true;
            }
        }


        if (_gachaData.IsStepUpGacha == true)
        {
            isStepUpGacha = true;
        }

        // For step-up gachas the displayed spin count is the stored play count, and there is never
        // a free bonus.
        if (isStepUpGacha == true)
        {
            data.SpinCount = _playCount;
            data.FreeBonus = 0;
        }
        else
        {
            uint price = _gachaData.price;
            uint totalPoints;

            if (isPremium == true)
            {
            
                // Premium reads device currency directly, without the registration check that
                // GetTotalPoints applies.
                totalPoints = userProxy.GetDeviceCurrencyAmount();
            }
            else
            {
                totalPoints = GetTotalPoints(isPremium, userProxy);
            }

            uint spinCount = GetSpinCount(isPremium, price, totalPoints, _gachaData.maxSpinTimes);
            uint freeBonus;
            
            // The bonus applies once the play count reaches maxSpinTimes. For example, with
            // maxSpinTimes 10, play counts of 10 or more get maxSpinTimeFreeBonus.
            if (_playCount >= _gachaData.maxSpinTimes)
            {
                freeBonus = this._gachaData.maxSpinTimeFreeBonus;
            }
            else
            {
                freeBonus = 0;
            }

            if (isPremium == true)
            {
                data.SpinCount = _playCount;

                // Premium gives the bonus only when the play count equals the maximum exactly.
                // With a maximum of 10, a play count of 10 gets the bonus, but 11 gets 0.
                if (_playCount == _gachaData.maxSpinTimes)
                {
                    data.FreeBonus = freeBonus;
                }else{
                    data.FreeBonus = 0;
                }
            }else{
            // For friend-point gachas, a play count above 1 shows the number of spins the user can
            // afford. Otherwise it shows a single spin.
            if (this.PlayCount > 1)
            {
                data.SpinCount = spinCount;
            }
            else
            {
                data.SpinCount = 1;
            }

            data.FreeBonus = freeBonus;
        }
      }

        return data;
    }
 




    /// <summary>
    /// Same clamped count as the non-step-up path, but it uses GetTotalPoints, so unregistered
    /// premium users count as having 0.
    /// </summary>
    public uint GetMultiSpinCount(UserProxy userProxy)
    {
        uint price = _gachaData.price;
        uint totalPoints = GetTotalPoints(_gachaData.IsPremiumGacha, userProxy);

        return GetSpinCount(_gachaData.IsPremiumGacha, price, totalPoints, _gachaData.maxSpinTimes);
    }

    /// <summary>
    /// Premium always returns the maximum. Otherwise the result is the floor of points divided by
    /// price, kept between 1 and the maximum. Example: 1500 points at price 200 gives 7. 50 points
    /// at price 200 gives 0, which becomes 1.
    /// </summary>
    protected uint GetSpinCount(bool _isPremium ,uint price, uint totalPoints, uint maxSpinCount)
    {
        if (_isPremium)
        {
            return maxSpinCount;
        }

        uint spinCount = totalPoints / price;

        if (spinCount > maxSpinCount)
        {
            return maxSpinCount;
        }
        else if (spinCount < 1)
        {
            return 1;
        }

        return spinCount;
    }


    /// <summary>
    /// Premium returns 0 for unregistered accounts and device currency otherwise. Non-premium
    /// returns friend points.
    /// </summary>
    protected uint GetTotalPoints(bool _isPremium, UserProxy userProxy)
    {
        if (_isPremium)
        {
            if (SG2Instance.UserAccount.IsRegistered == false)
            {
                return 0;
            }

            return userProxy.GetDeviceCurrencyAmount();
        }

        if (!_isPremium)
        {
            return userProxy.friendPoints;
        }
        return 0;
    }
}
