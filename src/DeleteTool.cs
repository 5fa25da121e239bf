using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sells what the player clicks: the object leaves the game with what it hosts, and the player gets
/// back their sell value (CostData.GetSellValue). Floor tiles, walls, unselectable objects and
/// whatever a delete check refuses (quest items...) stay.
/// </summary>
public class DeleteTool : MouseTool {
    public static readonly DeleteTool instance = new DeleteTool();

    /// <summary>The highlight colour of what would be sold.</summary>
    private const int DeleteHighlight = 1;

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        SetHighlighted(NoTool.IsSelectable(objectUnderMouse) ? objectUnderMouse : null, DeleteHighlight);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        ObjectData o = objectUnderMouse;
        if (o == null) {
            return;
        }
        HideHighlight();
        objectUnderMouse = null;
        ModelThread.Do(() => {
            Delete(o);
        });
    }

    /// <summary>
    /// Model thread: sells the object (and everything it hosts) if it may be sold, otherwise tells
    /// the player why not.
    /// </summary>
    public void Delete(ObjectData obj) {
        if (obj == null || !obj.isAlive) {
            return;
        }
        Model model = obj.model ?? ModelThread.model;
        string reason = GetCannotDeleteReason(obj);
        if (reason != null) {
            Notify(reason);
            return;
        }
        int refund = GetRefund(model, obj);
        bool wasInGameWorld = obj.inGameWorld;
        Vector3 where = wasInGameWorld ? obj.Get<Vector3>(Events.GetPosition) : Vector3.zero;
        ResourceData.MoneyType moneyType = model.costData.GetMoneyType(obj.GetSpec());

        model.RemoveObject(obj);

        if (wasInGameWorld) {
            model.playerData.resources.ChangeMoneyAt(refund, where, moneyType);
        }
        else {
            model.playerData.resources.ChangeMoneyAtMouse(refund, moneyType);
        }
    }

    /// <summary>Null when the object may be sold, otherwise why not.</summary>
    public static string GetCannotDeleteReason(ObjectData obj) {
        if (obj.floor != null || obj.wall != null || obj.HasTag("unselectable")) {
            return Translate("cannotDeleteThis");
        }
        if (obj.questItem) {
            return Translate("cannotSellQuestItem");
        }
        return obj.CanBeDeleted();
    }

    /// <summary>
    /// The sell value of the object and of everything hosted on it, which is sold with it.
    /// </summary>
    private static int GetRefund(Model model, ObjectData obj) {
        int refund = 0;
        Stack<ObjectData> toValue = new Stack<ObjectData>();
        HashSet<ObjectData> seen = new HashSet<ObjectData>();
        toValue.Push(obj);
        while (toValue.Count > 0) {
            ObjectData o = toValue.Pop();
            if (o == null || !o.isAlive || !seen.Add(o)) {
                continue;
            }
            refund += model.costData.GetSellValue(o);
            if (o.hosting != null) {
                foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe()) {
                    toValue.Push(child);
                }
            }
        }
        return refund;
    }
}
