/*
 * Horizontal row of stickers that draws from StickerGrid's shared pool and keeps the given order,
 * with no sorting and no unchanged-data check. SetStickers returns the current stickers to the
 * pool, resets the layout and adds each new sticker through AddUIObject with 40.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StickerRow : OnceLayoutHorizontal
{
    /// <summary>
    /// Forwards to StickerGrid's static pool, which is why CreateUI calls SetupGlobalStickerPool
    /// before SetStickers can use it.
    /// </summary>
    public static ObjectPool<Sticker> stickerPool => StickerGrid.stickerPool;
    public static RectTransform stickerPoolParent => StickerGrid.stickerPoolParent;

    private HashSet<Sticker> currentStickers = new HashSet<Sticker>();
    private bool maskable = false;
    private float width, cellCap, spacingFactor;

    public override void CreateUI()
    {
        base.CreateUI();
        StickerGrid.SetupGlobalStickerPool();
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetStickers(IEnumerable<StickerData> stickers)
    {
        ReturnToPool();
        currentStickers.Clear();
        ResetLayout();
        // Instantiate one set of stickers.
        foreach (var d in stickers)
        {
            var s = stickerPool.GetInstance();
            s.SetMaskable(maskable);
            s.SetStickerData(d);
            AddUIObject(s, 40);
            currentStickers.Add(s);
        }
    }

    internal StickerRow SetMaskable()
    {
        maskable = true;
        return this;
    }

    /// <summary>
    /// Moves each sticker back under the inactive pool parent before clearing the set, so it
    /// disappears from this row.
    /// </summary>
    internal void ReturnToPool()
    {
        foreach (var v in currentStickers)
        {
            stickerPool.ReturnToPool(v);
            v.rectTransform.SetParent(stickerPoolParent, false);
        }
        currentStickers.Clear();
    }
}
