// Stand-in for UnityEngine.UI.Extensions.FancyScrollView<TData>: lays its data out as cells copied from a cell prefab.
// A cell's position is (data index - scroll position) * cellInterval + cellOffset; cells between 0 and 1 are shown.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    public class FancyScrollView<TData> : MonoBehaviour
    {
        [SerializeField] protected float cellInterval = 0.2f;
        [SerializeField] protected float cellOffset = 0.5f;
        [SerializeField] protected GameObject cellBase;
        [SerializeField] protected Transform cellContainer;

        protected List<TData> cellData = new List<TData>();
        readonly List<FancyScrollViewCell<TData>> cells = new List<FancyScrollViewCell<TData>>();
        float currentPosition;

        protected void Awake()
        {
            if (cellBase != null) cellBase.SetActive(false);
        }

        public FancyScrollViewCell<TData> GetCellAtDataIndex(int dataIndex)
        {
            foreach (var cell in cells) if (cell != null && cell.DataIndex == dataIndex) return cell;
            return null;
        }

        // Changes one item's data without redrawing the cells.
        public void ModifyCellDataSilent(int dataIndex, Func<TData, TData> modify)
        {
            if (dataIndex >= 0 && dataIndex < cellData.Count) cellData[dataIndex] = modify(cellData[dataIndex]);
        }

        protected void UpdateContents()
        {
            for (int i = cells.Count - 1; i >= cellData.Count; i--)
            {
                if (cells[i] != null) Destroy(cells[i].gameObject);
                cells.RemoveAt(i);
            }
            UpdatePosition(currentPosition);
        }

        protected void UpdatePosition(float position)
        {
            currentPosition = position;
            for (int i = 0; i < cellData.Count; i++)
            {
                float cellPosition = (i - position) * cellInterval + cellOffset;
                bool visible = cellPosition >= 0f && cellPosition <= 1f;
                FancyScrollViewCell<TData> cell = i < cells.Count ? cells[i] : null;
                if (cell == null && visible) cell = CreateCell(i);
                if (cell == null) continue;
                cell.SetVisible(visible);
                if (!visible) continue;
                cell.DataIndex = i;
                cell.UpdateContent(cellData[i]);
                cell.UpdatePosition(cellPosition);
            }
        }

        FancyScrollViewCell<TData> CreateCell(int index)
        {
            if (cellBase == null) return null;
            var go = Instantiate(cellBase, cellContainer != null ? cellContainer : transform);
            go.SetActive(true);
            var cell = go.GetComponent<FancyScrollViewCell<TData>>();
            while (cells.Count <= index) cells.Add(null);
            cells[index] = cell;
            return cell;
        }
    }
}
