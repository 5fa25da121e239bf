/*
 * Value object that describes one sticker: an image or a model, an optional label, a tooltip, a
 * tint, a sort order and an unhappy flag. The constructors that take an int treat -1 as no label
 * and otherwise use the number's text. The model variant without that rule is built by a static
 * factory over the private constructor.
 */
using System;
using UnityEngine;

public class StickerData : IEquatable<object>
{
    public string image;
    public string model;
    public string label;
    public string tooltip;
    public Color color;
    public int order;
    public bool unhappy;

    private StickerData()
    {
    }

    public StickerData(string image, string number, string tooltip, int order = 0, bool unhappy = false)
    {
        this.image = image;
        label = number;
        this.tooltip = tooltip;
        color = Color.white;
        this.order = order;
        this.unhappy = unhappy;
    }

    public StickerData(string image, int number, string tooltip, int order)
    {
        this.image = image;
        if(number != -1)
        {
            label = number.ToString();
        }
        this.tooltip = tooltip;
        color = Color.white;
        this.order = order;
    }

    public static StickerData Model(string number, string tooltip, string model, int order, bool unhappy = false)
    {
        return new StickerData
        {
            model = model,
            label = number,
            tooltip = tooltip,
            color = Color.white,
            order = order,
            unhappy = unhappy,
        };
    }

    public StickerData(int number, string tooltip, string model, int order)
    {
        this.model = model;
        if (number != -1)
        {
            label = number.ToString();
        }
        this.tooltip = tooltip;
        color = Color.white;
        this.order = order;
    }

    public StickerData(string image, int number, string tooltip, Color color, int order)
    {
        this.image = image;
        if (number != -1)
        {
            label = number.ToString();
        }
        this.tooltip = tooltip;
        this.color = color;
        this.order = order;
    }

    /// <summary>
    /// Compares every field except unhappy, so two stickers that differ only in that flag are
    /// equal. GetHashCode also leaves it out, which keeps the hashes of equal stickers equal.
    /// </summary>
    public override bool Equals(object other)
    {
        var o = other as StickerData;
        if (o == null)
        {
            return false;
        }
        return this.image == o.image && this.model == o.model && this.label == o.label && this.tooltip == o.tooltip && this.color == o.color && this.order == o.order;
    }

    /// <summary>
    /// Starts at 17, and for each field multiplies by 23 and adds that field's hash, with null
    /// strings adding 0. For example, a null image gives 17 * 23 + 0 = 391 after the first step.
    /// unchecked lets the products wrap instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 17;
            hash = hash * 23 + (image?.GetHashCode() ?? 0);
            hash = hash * 23 + (model?.GetHashCode() ?? 0);
            hash = hash * 23 + (label?.GetHashCode() ?? 0);
            hash = hash * 23 + (tooltip?.GetHashCode() ?? 0);
            hash = hash * 23 + color.GetHashCode();
            hash = hash * 23 + order.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Changes this instance and returns it for chaining.
    /// </summary>
    internal StickerData SetOrder(int o)
    {
        this.order = o;
        return this;
    }
}
