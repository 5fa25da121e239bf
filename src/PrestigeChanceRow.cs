/*
 * Text row that formats one Data as count, spec name cut with Truncate(16), value and chance. It
 * skips reformatting when given the same Data again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PrestigeChanceRow : TextWrapper
{
    Data lastData = null;

    public override void CreateUI()
    {
        base.CreateUI();
        Margin(2, 2, 5, 5);
    }

    public void SetData(Data d)
    {
        if(lastData == d)
            return;
        lastData = d;

        var text = SS.Get("prestigeChanceRow", d.howMany, SS.Get(d.spec.id).Truncate(16), d.value, d.chance);
        Text(text);
    }
}
