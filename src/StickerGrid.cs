/*
 * Lays out a set of stickers in a grid whose row count and square cell size depend on the number
 * of stickers and the grid's width. All grids and rows share one static sticker pool, parked under
 * an inactive object on the UI canvas. ShowStickers rebuilds only when the sticker data has
 * changed, sorting by order before taking stickers from the pool. UpdateCellSize recomputes the
 * layout after each rebuild and each resize.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class StickerGrid : GridLayoutWrapper
{
    /// <summary>
    /// Shared by every StickerGrid and StickerRow, and created once by SetupGlobalStickerPool.
    /// </summary>
    public static ObjectPool<Sticker> stickerPool;
    public static RectTransform stickerPoolParent;

    private HashSet<Sticker> currentStickers = new HashSet<Sticker>();
    private bool maskable = false;
    private float width, cellCap, spacingFactor;

    private List<StickerData> lastStickerData;
    private int rows;

    public override void CreateUI()
    {
        base.CreateUI();
        SetupGlobalStickerPool();
        ChildAlignment(TextAnchor.MiddleCenter);
        DisableContentSizeFitter();
    }

    public override void Style()
    {
        base.Style();
    }

    public static void SetupGlobalStickerPool()
    {
        if (stickerPool == null)
        {
            stickerPool = new ObjectPool<Sticker>(CreateSticker);
        }
        if (stickerPoolParent == null)
        {
            // Avoid multiple sticker groups having the same parent.
            var g = new GameObject();
            stickerPoolParent = g.AddComponent<RectTransform>();
            stickerPoolParent.SetParent(UIKit.uiCanvas.transform);
            // The parent is inactive, so pooled stickers under it stay hidden.
            g.SetActive(false);
            g.name = "UnusedStickers";
        }
    }

    private static Sticker CreateSticker()
    {
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.StickerItem);
        var r = UIKit.CreateUI<Sticker>(stickerPoolParent, null);
        r.Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return r;
    }

    internal void Spec(ObjectSpec spec)
    {
        var stickers = spec.GetMany<Model, StickerData>(EventsSpec.GetStickers, ModelThread.model);
        ShowStickers(stickers);
    }

    /// <summary>
    /// Reads the stickers on the calling thread and shows them on the render thread.
    /// </summary>
    public void SetObject(ObjectData o)
    {
        var stickers = o.GetMany<StickerData>(Events.GetStickers);
        RenderThread.Do(()=> ShowStickers(stickers));
    }

    private void ShowStickers(List<StickerData> stickers)
    {
        if (lastStickerData == null || !lastStickerData.ContentEquals(stickers))
        {
            lastStickerData = stickers;
            // Put old stickers back in the pool.
            foreach (var v in currentStickers)
            {
                stickerPool.ReturnToPool(v);
                v.rectTransform.SetParent(stickerPoolParent, false);
            }
            currentStickers.Clear();
            // Instantiate one set of stickers.
            stickers = stickers.OrderBy(d => d.order).ToList();
            // OrderBy is stable, so stickers with equal order values keep their incoming order.
            foreach (var d in stickers)
            {
                var s = stickerPool.GetInstance();
                s.SetMaskable(maskable);
                s.SetStickerData(d);
                s.rectTransform.SetParent(rectTransform, false);
                currentStickers.Add(s);
            }
            UpdateCellSize();
        }
    }

    /// <summary>
    /// cellCap is scaled from screen-height units at the time of the call; spacingFactor is a
    /// fraction of the cell size.
    /// </summary>
    public StickerGrid SetCellCapAndSpacingFactor(int cellCap, float spacingFactor)
    {
        this.cellCap = UIKit.ScaleYDimension(cellCap);
        this.spacingFactor = spacingFactor;
        return this;
    }

    /// <summary>
    /// Rows depend on the count: up to 4 items use 1 row, 5 to 10 use 2, 11 to 18 use 3, and more
    /// use 4. Columns are ceil(count / rows), except that 11 to 14 items use 5. Example: width 200,
    /// spacingFactor 0.2 and 8 items give 2 rows, 4 columns and a cell of 200 * 0.8 / 4 = 40,
    /// capped by cellCap. With a cap of 30, horizontal spacing is 6 and vertical spacing is 9,
    /// since two rows get 1.5 times more.
    /// </summary>
    private void UpdateCellSize()
    {
        var itemCount = currentStickers.Count;
        if (itemCount == 0)
        {
            CellSize(37, 37);
        }
        if (itemCount <= 4)
        {
            rows = 1;
        }
        else if (itemCount <= 10)
        {
            rows = 2;
        }
        else if (itemCount <= 18)
        {
            rows = 3;
        }
        else
        {
            rows = 4;
        }

        var itemWidth = Mathf.CeilToInt((float)itemCount / rows);
        if (itemCount >= 11 && itemCount < 15)
        {
            // specialization for 2 x 4-5 items, better balance
            itemWidth = 5;
        }
        var f = width * (1 - spacingFactor) / itemWidth;
        var size = Mathf.Min(f, cellCap);
        var spacing = size * spacingFactor;
        var verticalSpacing =  rows == 2 ? size * spacingFactor * 1.5f : size * spacingFactor;
        
        Spacing(spacing, verticalSpacing);
        CellSizeAlreadyScaled(size, size);
        Contraint(GridLayoutGroup.Constraint.FixedRowCount, rows);
    }

    internal StickerGrid SetMaskable()
    {
        maskable = true;
        return this;
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Width is cached here because UpdateCellSize divides it among the columns.
        width = rectTransform.rect.width;
        UpdateCellSize();
    }

    internal int GetRows()
    {
        return rows;
    }
}
