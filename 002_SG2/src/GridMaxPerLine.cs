/*
 * Keeps the UIGrid on this object set to as many cells per line as fit inside the clip area of the
 * parent UIPanel, checking on Start and every frame, in edit mode too. Panel size, cell size and
 * arrangement are cached. Only when IsDirty is set or a value relevant to the current arrangement
 * changes does it recompute maxPerLine, lay the grid out again and pull the draggable panel back
 * inside its bounds.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class GridMaxPerLine : MonoBehaviour
{
    private bool _isDirty = true;

    protected UIPanel _panel;
    protected UIDraggablePanel _draggablePanel;
    protected UIGrid _grid;
    protected Transform _gridTrans;

    protected int _lastPerLineX;
    protected int _lastPerLineY;
    protected UIGrid.Arrangement _lastArrangement;
    protected float _lastPanelWidth = -1; 
    protected float _lastCellWidth = -1;
    protected float _lastPanelHeight = -1;
    protected float _lastCellHeight = -1;
    
    /// <summary>
    /// Use or set by user if you need to set this value to 'true' to force update;
    /// </summary>
    public bool IsDirty
    {
        get
        {
            return _isDirty;
        }
        set
        {
            _isDirty = value;
        }
    }

    private void Start()
    {
        UpdateGrid();
    }

    private void Update()
    {
        UpdateGrid();        
    }

    public void UpdateGrid()
    {
        // panel
        if (_panel == null)
        {
            _panel = NGUITools.FindInParents<UIPanel>(gameObject);
        }
        // The UIDraggablePanel must be on the panel's own GameObject; unless panel, draggable
        // panel and grid are all found, the update below is skipped.
        if (_panel != null && _draggablePanel == null)
        {
            _draggablePanel = _panel.GetComponent<UIDraggablePanel>();
        }

        // grid
        if (_grid == null)
        {
            // Expects a UIGrid on this same GameObject, because its transform is read straight
            // away.
            _grid = GetComponent<UIGrid>();
            _gridTrans = _grid.transform;
        }

        // logic
        if (_panel != null && _draggablePanel != null && _grid != null)
        {
            Vector4 clipRange = _panel.clipRange;

            // For a Horizontal grid only panel width and cell width trigger a rebuild, and for
            // Vertical only height and cell height. Any other arrangement rebuilds only when the
            // arrangement changes or IsDirty is set.
            if (_isDirty || _lastArrangement != _grid.arrangement ||
                (_lastArrangement == UIGrid.Arrangement.Horizontal && (_lastPanelWidth != clipRange.z || _lastCellWidth != _grid.cellWidth)) ||
                (_lastArrangement == UIGrid.Arrangement.Vertical && (_lastPanelHeight != clipRange.w || _lastCellHeight != _grid.cellHeight)))
            {
                _lastPanelWidth = clipRange.z;
                _lastPanelHeight = clipRange.w;
                _lastCellWidth = _grid.cellWidth;
                _lastCellHeight = _grid.cellHeight;
                _lastArrangement = _grid.arrangement;
                _isDirty = false;

                // Counts the cells that fit after subtracting clip softness: width 640, softness
                // 20 and cell width 100 give (int)6.2 = 6 per line. Max keeps at least 1 when a
                // cell is wider than the panel.
                _lastPerLineX = Mathf.Max(1, (int)((_lastPanelWidth - _panel.clipSoftness.x) / _grid.cellWidth));
                _lastPerLineY = Mathf.Max(1, (int)((_lastPanelHeight - _panel.clipSoftness.y) / _grid.cellHeight));
                _grid.maxPerLine = _lastArrangement == UIGrid.Arrangement.Horizontal ? _lastPerLineX : _lastPerLineY;
                // Once maxPerLine has changed, the grid is laid out again and the scroll position
                // is restricted to the new content bounds.
                _grid.Reposition();
                _draggablePanel.RestrictWithinBounds(true);
            }
        }
    }
}
