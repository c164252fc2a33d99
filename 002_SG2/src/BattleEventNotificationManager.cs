/*
 * Queues battle notifications and shows them through a fixed pool of cells. Initialize must run
 * first: it creates the lists and poolCount inactive cells under this object, and before that,
 * adding notifications does nothing. Update takes the oldest queued item at most once per
 * cellActivateInterval, and only once that item is at least a second old. It then places a pooled
 * cell in the next row and shows it. When a cell finishes hiding, OnDidHideCell returns it to the
 * pool, resets the row counter if no cell is active, and raises the manager's hide event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class BattleEventNotificationData
{
    public enum NotificationType
    {
        Invalid = 0,
        Achievement,
        Hunt,
    };

    /// <summary>
    /// type holds a NotificationType value as a uint. availableTime is a realtimeSinceStartup
    /// moment before which the item is not shown.
    /// </summary>
    public uint     type = 0;
    public string   title = null;
    public float    availableTime = 0f;
}

public class BattleEventNotificationManager
    : MonoBehaviourBase
{
    public delegate void OnDidShowNotificationHandler(BattleEventNotificationManager notificationManager);
    public delegate void OnDidHideCellHandler(BattleEventNotificationManager notificationManager);

    public GameObject   notificationCellPrefab = null;
    
    public float    notificationCellMargin = 10f;
    public int      poolCount = 10;
    public float    cellActivateInterval = 0.5f;
    
    /// <summary>
    /// Spaces out activations; it is cleared after each attempt and set again by
    /// WaitCellActivateInterval.
    /// </summary>
    protected bool      _isReadyActivate = false;
    
    /// <summary>
    /// Row for the next cell, counted down from the top; it wraps at poolCount and resets when no
    /// cell is active.
    /// </summary>
    protected uint  _displayIndex = 0;
    
    protected List<BattleEventNotificationData>  _notifications = null;
    protected List<BattleEventNotificationCell>  _activeCells = null;
    protected List<BattleEventNotificationCell>  _pool = null;
    
    public OnDidShowNotificationHandler OnDidShowNotification = null;
    public OnDidHideCellHandler         OnDidHideNotification = null;
    
    public void Initialize ()
    {
        _isReadyActivate = true;
        
        _displayIndex = 0;
        
        _notifications = new List<BattleEventNotificationData>();
        _activeCells = new List<BattleEventNotificationCell>();
        _pool = new List<BattleEventNotificationCell>();

        for (int i = 0; i < poolCount; ++i) {
            GameObject instance = NGUIUtils.Instantiate(notificationCellPrefab, _transform, null);
            BattleEventNotificationCell cell = instance.GetComponent<BattleEventNotificationCell>();
            NGUIUtils.SetActiveDownwards(instance, false);
            
            PushToPool(cell);
        }
    }
    
    public void Update ()
    {
        // The interval is spent even when ActivateNotification returns early because the oldest
        // item is not yet available. Such an item is therefore retried every cellActivateInterval,
        // not every frame.
        if (_notifications == null || _notifications.Count == 0 || _pool == null || _pool.Count == 0 || !_isReadyActivate) {
            return;
        }
        
        ActivateNotification();
        _isReadyActivate = false;
        StartCoroutine(WaitCellActivateInterval());
    }
    
    public void AddAchievementNotification (SG2.MasterQuestConditionalAchievementData achievement)
    {
        if (_notifications == null) {
            return;
        }
        
        BattleEventNotificationData notification = new BattleEventNotificationData();
        notification.type = (uint)BattleEventNotificationData.NotificationType.Achievement;
        notification.title = (string)achievement.name;
        // Real time, so the one-second delay ignores the game's time scale; an item added at 12.0
        // can show after 13.0.
        notification.availableTime = Time.realtimeSinceStartup + 1f;
        
        _notifications.Add(notification);
    }

    public void ActivateNotification ()
    {
        if (_notifications == null || _notifications.Count == 0 || _activeCells == null || _pool == null || _pool.Count == 0 || notificationCellPrefab == null) {
            return;
        }
        
        // Only the front of the queue is checked, so a later item never overtakes an earlier one.
        BattleEventNotificationData notification = _notifications[0];
        if (notification.availableTime >= Time.realtimeSinceStartup) {
            return;
        }
        
        BattleEventNotificationCell cell = PopFromPool();
        if (cell != null) {
            // The item leaves the queue only once a cell is actually taken, so nothing is dropped
            // when the pool is empty.
            _notifications.RemoveAt(0);
            
            // Rows stack downward. With Height 40, margin 10 and _displayIndex 2, the cell sits at
            // y = -100 and x = 0, and Show slides it left from there.
            cell.transform.localPosition = new Vector3(0f, (cell.Height + notificationCellMargin) * -1f * _displayIndex, 0f);
            cell.UpdateIcon(notification.type);
            cell.UpdateLabel(notification.title);
            
            // Handlers are assigned on every activation because cells are reused.
            cell.OnDidShow = new BattleEventNotificationCell.OnDidShowHandler(OnDidShowCell);
            cell.OnDidHide = new BattleEventNotificationCell.OnDidHideHandler(OnDidHideCell);
            cell.Show();
            
            _activeCells.Add(cell);
            
            ++_displayIndex;
            if (_displayIndex >= poolCount) {
                _displayIndex = 0;
            }
        }
    }
    
    protected IEnumerator WaitCellActivateInterval ()
    {
        yield return new WaitForSeconds(cellActivateInterval);
        _isReadyActivate = true;
    }

    protected string GetConditionTitle (SG2.MasterQuestAchievementConditionData condition)
    {
        string title = string.Empty;
        // Returns an empty string when no condition data matches condition.type.
        SG2.MasterQuestAchievementConditionDataUtils.Data condData = SG2.MasterQuestAchievementConditionDataUtils.GetById(condition.type);
        if (condData != null) {
            title = condData.Translate(condition);
        }
        return title;
    }
    
    protected BattleEventNotificationCell PopFromPool ()
    {
        BattleEventNotificationCell cell = null;

        // Takes from the end, so the most recently returned cell is reused first. The cell is
        // activated before it is handed out, and the method returns null when the pool is empty or
        // missing.
        if (_pool != null && _pool.Count > 0) {
            int lastIndex = (_pool.Count - 1);
            cell = _pool[lastIndex];
            NGUIUtils.SetActiveDownwards(cell.gameObject, true); 
            _pool.RemoveAt(lastIndex);
        }
        
        return cell;
    }
    
    protected void PushToPool (BattleEventNotificationCell cell)
    {
        if (_pool == null) {
            return;
        }
        
        _pool.Add(cell);
    }

    protected void OnDidShowCell (BattleEventNotificationCell cell)
    {
        if (OnDidShowNotification != null) {
            OnDidShowNotification(this);
        }
    }

    protected void OnDidHideCell (BattleEventNotificationCell cell)
    {
        // The cell is deactivated and pooled before OnDidHideNotification runs, so a listener
        // already sees the refilled pool.
        _activeCells.Remove(cell);
        NGUIUtils.SetActiveDownwards(cell.gameObject, false);
        PushToPool(cell);
        
        // Once every cell is gone, new notifications start again at the top row.
        if (_activeCells.Count == 0) {
            _displayIndex = 0;
        }
        
        if (OnDidHideNotification != null) {
            OnDidHideNotification(this);
        }
    }
}
