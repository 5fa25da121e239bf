/*
 * Shows the reply choices for a message, or the reply already chosen. SetReplies fills buttons
 * from a pool for an unanswered message; clicking one runs the button's requirement check and
 * action on the model thread, records the choice, and reloads the message window on the render
 * thread.
 */
using System.Linq;
using UnityEngine;

public class Reply : Layout {
	private ObjectPoolContainer buttonPool;
	private TextWrapper reply;
	private MessageData mData;
	private bool newMessage;

	public override void CreateUI() {
		base.CreateUI();
		Add(out buttonPool)
			.SetCreateMethod(CreateButton)
			.Finish();

		Vertical()
			.ScaledSpacing(10)
			.Padding(0,0,55,0);

		this.OpenStyle(StyleSheet.MessageReply);
		this.OpenStyle(StyleSheet.MessageChosenReply);
		Add(out reply)
			.Finish();
		this.CloseStyle();
		this.CloseStyle();
	}

	public override void Style() {
		base.Style();
	}

	public Reply NewMessage() {
		this.newMessage = true;
		return this;
	}

	private FlatTextButton CreateButton() {
		OpenStyle(StyleSheet.Global);
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.MessageReply);
		FlatTextButton button;
		Add(out button)
			.Anchor(UIAnchor.TopStretch)
			.Height(33)
			.Finish();
		button.textWrapper.Alignment(TMPro.TextAlignmentOptions.MidlineLeft);
		button.OnClick(()=>OnClick(button.id));
		CloseStyle();
		CloseStyle();
		CloseStyle();
		return button;
	}

	/// <summary>
	/// Every call first takes back all buttons, so a message with no reply buttons or a null
	/// message leaves the panel hidden and empty.
	/// </summary>
	internal void SetReplies(MessageData mData) {
		this.buttonPool.ReturnAllToPool();
		if (mData == null) {
			gameObject.SetActive(false);
			return;
		}
		this.mData = mData;
		// Inserts are localised and passed to each reply string; with none, an empty array is
		// used.
		var inserts = mData.inserts != null ? mData.inserts.SSAll().ToArray() : new string[0];
		// yourReply holds the chosen button's index plus one, so 0 means no reply yet.
		if (mData.yourReply == 0) {
			this.reply.gameObject.SetActive(false);
			if (mData.buttons != null) {
				for (int i = 0; i < mData.buttons.Count; i++) {
					// Reply text keys are the message id followed by ".reply." and the button
					// index, e.g. index 2 gives "<id>.reply.2".
					var id = mData.id + ".reply." + i;
					var button = this.buttonPool.GetInstance<FlatTextButton>();
					button.Text(SS.Get(id, inserts));
					button.OnPointerExit(null);
					button.rectTransform.SetParent(this.rectTransform, false);
					// The button index is stored as text and parsed back in OnClick to find the
					// matching entry in mData.buttons.
					button.id = i.ToString();
				}
				this.gameObject.SetActive(true);
			} else {
				this.gameObject.SetActive(false);
				return;
			}
		} else {
			// Button index yourReply minus one gives the chosen reply's key, e.g. yourReply 1
			// shows reply 0.
			this.reply.Text(SS.Get("youReplied", SS.Get(mData.id + ".reply." + (mData.yourReply-1), inserts)));
			this.reply.gameObject.SetActive(true);
		}
		rectTransform.SetAsLastSibling();
	}

	/// <summary>
	/// A reply whose requirement is not met shows a message and records nothing; otherwise its
	/// action runs, the choice is stored as index plus one, and the window reloads so SetReplies
	/// shows the chosen reply.
	/// </summary>
	private void OnClick(string id) {
		ModelThread.Do(()=>{
			var button = mData.buttons[int.Parse(id)];
			if (button.req != null && !button.req.IsComplete(ModelThread.model)) {
				RenderThread.Do(()=>
					SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"))
				);
				return;
			}
			ModelThread.model.playerData.scenario.Do(button.doOnClick);
			mData.yourReply = int.Parse(id)+1;
			RenderThread.Do(()=>{
				if (newMessage)
					SingletonPrefab<Backbone>.instance.gameUI.newMessage.Reload();
				else
					SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
			});
		});
	}
}
