#define SYSLOG_ERROR

using System;

#pragma warning disable 108

namespace SG2
{
	/// <summary>
	/// API: シリアルコードの入力
	/// </summary>
	public class UserSerialCodeAPI : ClientAPI<UserSerialCodeRequest, UserSerialCodeResponse>
	{
		/// <summary>
		/// レスポンスデータ
		/// </summary>
		protected UserSerialCodeResponse	_response;

		/// <summary>
		/// リクエストデータ
		/// </summary>
		protected UserSerialCodeRequest _request;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="request">リクエストデータ</param>
		public UserSerialCodeAPI (UserSerialCodeRequest request)
		{
			_request = request;
		}

		/// <summary>
		/// ユーザーシリアルcodeの形態
		/// </summary>
		public UserSerialCodeResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// API 呼び出しの実行
		/// </summary>
		/// <param name="OnFinished">成功時、失敗時を問わず、呼びだされるコールバック</param>
		public override void Execute(Action<APIError> OnFinished)
		{
			// Service mails from the reply are merged. A merge failure takes the place of the
			// absent server error, so OnFinished reports it.
			_CallAPI("serials/codes/input", _request, delegate(APICall<UserSerialCodeRequest, UserSerialCodeResponse> apiCall)
			{
				APIError e = apiCall.Error;

				// エラーなしの場合
				if (e == null)
				{
					// レスポンスオブジェクトを取得する
					_response = apiCall.Response;

					// ユーザーデータを更新する
					e = User.UpdateData
					(
						delegate(UserData prevData, UserData curData, uint now)
						{
							// プロフィール情報を解析する
							return ReadUserData(_response, curData, now);
						}
					);
				}

				// エラーの場合
				if (e != null)
				{
					Dbg.Error("SG2.UserSerialCodeAPI: " + e);
				}
				else
				{
				}

				// 終了コールバックを呼び出す
				OnFinished(e);
			});
		}

		/// <summary>
		/// レスポンスデータを、ユーザーデータに結合する
		/// </summary>
		/// <param name="response">レスポンスデータ</param>
		/// <param name="curData">アクセス対象のユーザーデータ</param>
		/// <param name="now">現在時刻の解析</param>
		/// <returns>成功したかどうかを返す</returns>
		public static bool ReadUserData(UserSerialCodeResponse response, UserData curData, uint now)
		{
			// Only service mails are read, and the result decides whether UpdateData succeeds.
			return curData.ReadServiceMails(response.serviceMails, now);
		}
	}
}
