/*
 * One row of the message log. It shows a message's text and an optional icon, and offers a delete
 * button that asks for confirmation before deleting that message or every message of its type.
 * SetData fills the visible parts straight away, then looks up the message's type and deletability
 * on the model thread, and hides the delete button back on the render thread if the message can't
 * be deleted. Deleting queues the model change and starts the list's delete animation at once;
 * AnimateDelete shrinks the row and, when asked, reloads the message window.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LogRow : BasicButton
{

    private TextWrapper eventText;

    private ImageWrapper rightIcon;
    public FlatImageButton delete;

    int mUID;

    string type = null;
    bool deletable;

    bool animating = false;

    /// <summary>
    /// Row data as handed to SetData; CompareTo sorts ascending by order alone and treats equal
    /// orders as ties.
    /// </summary>
    public class Data : System.IComparable<Data>, System.IEquatable<Data>
    {
        public int messageUID;
        public int uid;
        public int order;
        public string text;
        public bool isNew;
        public bool interactable;

        public string icon;

        public bool isCurrent;

        Data()
        {
        }

        public Data(string text, int messageUID, bool interactable = false, ObjectData o = null, int order = 0, string icon = null, bool isNew = false)
        {
            this.text = text;
            // Without an ObjectData, uid stays 0.
            if (o != null)
            {
                uid = o.uid;
            }
            this.order = order;
            this.interactable = interactable;
            this.isNew = isNew;
            this.icon = icon;
            this.messageUID = messageUID;
        }

        public ObjectData GetObjectData(Model m)
        {
            return m.GetObjectByUID(uid);
        }

        public int CompareTo(Data other)
        {
            if (order > other.order)
            {
                return 1;
            }
            else
            if (order < other.order)
            {
                return -1;
            }
            else
            return 0;
        }

        public bool Equals(Data other)
        {
            // Comparing with null returns false rather than throwing.
            if (other == null)
            {
                return false;
            }
            return uid == other.uid && order == other.order && isNew == other.isNew && interactable == other.interactable;
        }

        public override int GetHashCode()
        {
            // Seeds 17 and 23 mix the fields into one int; text must not be null, since its
            // GetHashCode is called directly.
            int hash = 17;
            hash = hash * 23 + uid;
            hash = hash * 23 + order;
            hash = hash * 23 + text.GetHashCode();
            hash = hash * 23 + isNew.GetHashCode();
            hash = hash * 23 + interactable.GetHashCode();
            hash = hash * 23 + (icon != null ? icon.GetHashCode() : 0);
            hash = hash * 23 + isCurrent.GetHashCode();
            return hash;
        }
    }

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(AnchorPresets.HorStretchMiddle, false);
        Pivot(UIAnchor.BottomLeft);
        Height(58, false);
        OpenStyle(StyleSheet.FoodChart);
        Add(out eventText).Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(30, 66, 0, 0).Anchor(AnchorPresets.StretchAll, false).Finish();
        CloseStyle();

        Add(out rightIcon).Image("side_objective").Anchor(0.79f, 0.9f, 0.33f, 0.66f).Finish();

        OpenStyle(StyleSheet.MessageDeleteButton);
        Add(out delete).Image("exit", 0.4f).OnClick(Delete).Anchor(0f, 0f, 1f, 1f).Height(25, false).Width(25).Finish();
        CloseStyle();
        // Hovering shows the delete button only for deletable messages, while leaving the row
        // always hides it.
        OnHoverOver(ShowDeleteButton);
        OnHoverOut(HideDeleteButton);
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetData(Data d)
    {
        eventText.Text(d.text);
        if (d.icon != null)
        {
            rightIcon.Image(d.icon);
            rightIcon.gameObject.SetActive(true);
        }
        else
        {
            rightIcon.gameObject.SetActive(false);
        }
        interactable = d.interactable;
        mUID = d.messageUID;

        // type and deletable are written on the model thread, so until that runs a reused row
        // still holds the values from its previous message.
        ModelThread.Do(() => {
            var message = ModelThread.model.playerData.logManager.GetMessage(mUID);
            if (message != null)
            {
                type = message.GetMessageType();
                deletable = message.IsTidyable(true);
            }
            else
            {
                type = null;
                deletable = false;
            }

            // The hide is posted back to the render thread because it changes a GameObject.
            RenderThread.Do(() => {
                if (!deletable) {
                    HideDeleteButton();
                }
            });
        });
    }

    public void PostDismiss()
    {
    }

    void Delete()
    {
        // deletable may not be set yet, or the message may not allow deletion, so the click just
        // hides the button.
        if (!deletable) {
            HideDeleteButton();
            return;
        }

        //Copy things to ensure they dont change when confirmation box is created
        int cachedMessageUID = mUID;
        string cachedType = type;

        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        SingletonPrefab<Backbone>.instance.gameUI.Add(out SingletonPrefab<Backbone>.instance.gameUI.dialog).Title(SS.Get("confirmDelete")).Text(SS.Get("confirmDeleteText"))
            .ButtonSizeFromHere(0, 55).FlatTextButton(SS.Get("cancel")).FlatTextButton(SS.Get("delete"), () => DoDelete(false, cachedType, cachedMessageUID), true).WidthAndHeight(535, 320);

        // The delete-all button is added only when the message's type was found.
        if (cachedType != null) {
            SingletonPrefab<Backbone>.instance.gameUI.dialog.ButtonSizeFromHere(190, 0).FlatTextButton(SS.Get("deleteAllMessagesOfType", SS.Get(cachedType)), () => DoDelete(true, cachedType, cachedMessageUID), false);
        }

        SingletonPrefab<Backbone>.instance.gameUI.dialog.Finish();

        // Three closes match the three styles opened above.
        CloseStyle();
        CloseStyle();
        CloseStyle();

        UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject);
    }

    void DoDelete(bool deleteAllOfType, string cachedType, int cachedMessageUID)
    {
        // The model change is queued while the list animation below starts immediately, without
        // waiting for it.
        ModelThread.Do(() => {
            //Delete the message
            if (deleteAllOfType && cachedType != null)
            {
                ModelThread.model.playerData.logManager.DeleteMessagesOfType(cachedType);
            }
            else
            {
                ModelThread.model.playerData.logManager.DeleteMessage(cachedMessageUID);
            }
        });

        // Only the single message's animation passes true, so that one triggers the window reload.
        SingletonPrefab<Backbone>.instance.gameUI.messageWindow.messageList.AnimateDeleteMessage(cachedMessageUID, true);
        if (deleteAllOfType && cachedType != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.messageWindow.messageList.AnimateDeleteAllMessagesOfType(cachedType);
        }
    }

    public void AnimateDelete(bool refresh)
    {
        // The animating flag makes repeated calls during a running shrink do nothing.
        if (!animating)
        {
            animating = true;
            // Rows that don't refresh take 0.35 seconds instead of 0.3.
            Go.to(rectTransform, 0.3f + (refresh?0:0.05f), new GoTweenConfig().scale(0f).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler((t) =>
            {
                // Scale is set back to one after the shrink so the row shows at full size when
                // used again.
                rectTransform.localScale = Vector3.one;
                if (refresh) SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
                animating = false;
            });
        }
    }

    internal void AnimateDeleteIfType(string type)
    {
        // Both type strings are compared by value, and a null type matches a null argument.
        if (this.type == type)
        {
            AnimateDelete(false);
        }
    }

    void HideDeleteButton()
    {
        delete.gameObject.SetActive(false);
    }

    void ShowDeleteButton()
    {
        if (deletable)
        {
            delete.gameObject.SetActive(true);
        }
    }

    public bool IsMessage(int uid)
    {
        return mUID == uid;
    }

    void OpenObjectWindow(ObjectData obj) {
        SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(obj);
    }

}
