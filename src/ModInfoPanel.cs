/*
 * Shows the details of one selected mod in a scrolling panel. CreateUI builds the layout once: a
 * title, a version and author line, a thumbnail and four text blocks. ShowModInfo blanks every
 * field through CleanUp and then starts a coroutine. That coroutine loads the thumbnail image from
 * disk first and only afterwards fills in the texts. The thumbnail stays hidden until a texture
 * has loaded, so a mod without an image shows text only.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ModInfoPanel : ScrollViewWrapperPanel {
	private ModInfo modInfo;

	private TextWrapper title;

	private RawImageWrapper thumb;

	private TextWrapper workshopId;
	
	private TextWrapper versionAndAuthor;

	private TextWrapper desc;

	private TextWrapper fileList;

	private TextWrapper validation;

	public override void CreateUI ()
	{
		base.CreateUI();

		AddScrollBar(18f);
		Layout layout;

		// The title uses the all-caps style. After CloseStyle, the version line and the thumbnail
		// take the outer style, and the four remaining texts share the main-text style.
		Add(out layout).Vertical().ScaledSpacing(10).Padding(50f, 50f, 50f, 50f)
			.Anchor(UIAnchor.CenterStretch)
			.OpenStyle(StyleSheet.AllCaps)
				.Add(out this.title)
				.Finish()
			.CloseStyle()
				.Add(out this.versionAndAuthor)
				.Finish()
				.Add(out this.thumb)
				.Finish()
			.OpenStyle(StyleSheet.ModInfoMainText)
				.Add<TextWrapper>(out this.desc).Finish()
				.Add<TextWrapper>(out this.workshopId).Finish()
				.Add<TextWrapper>(out this.validation).Finish()
				.Add<TextWrapper>(out this.fileList).Finish()
				.CloseStyle()
		.Finish();

		SetScrollableArea(layout.rectTransform);
		// Preferred-size fitting lets the layout grow with long descriptions and file lists, which
		// gives the scroll bar something to scroll.
		layout.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		this.thumb.gameObject.SetActive(false);
		this.thumb.rectTransform.localScale = 0.8f * Vector3.one;
	}
	public override void Style () {
		base.Style();
	}

	internal void ShowModInfo (ModInfo modInfo) {
		this.modInfo = modInfo;
		modInfo.SetNotNewlyUpdated();
		CleanUp();
		// CleanUp runs before the coroutine, so the panel stays blank while the thumbnail loads;
		// the texts only appear once LoadThumb has finished.
		base.StartCoroutine(SetThumbAndSetInfo(modInfo));
	}

	public IEnumerator SetThumbAndSetInfo (ModInfo modInfo) {
		yield return LoadThumb(modInfo.GetThumbName());
		ScrollToTop();

		this.title.Text(modInfo.folderName);

		// The author and version parts are each appended only when present, so a mod with neither
		// gets an empty line.
		string versionAndAuthorText = string.Empty;
		if (modInfo.author != null) {
			versionAndAuthorText += SS.Get("modAuthor", new object[] { modInfo.author });
		}
		if (modInfo.version != null) {
			versionAndAuthorText += SS.Get("modVersion", new object[] { modInfo.version });
		}
		this.versionAndAuthor.Text(versionAndAuthorText);

		this.desc.Text(modInfo.desc);

		// Local mods (workshopId 0) and workshop mods owned by this user list their files; any
		// other workshop item gets an empty list.
		if (modInfo.workshopId == 0 || modInfo.ownedByThisUser) {
			this.fileList.Text(modInfo.GetFileList());
		} else {
			this.fileList.Text(string.Empty);
		}

		this.validation.Text(modInfo.GetValidationString());
	}

	IEnumerator LoadThumb (string path) {
		if (File.Exists(path)) {
			using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture("file:///" + path.Replace("\\", "/"))) {
				yield return webRequest.SendWebRequest();
				// On a network error the thumbnail stays hidden, but the caller still goes on to
				// fill in the texts after this coroutine ends.
				if (webRequest.isNetworkError) {
					Debug.LogException(new Exception("Error trying to load mod thumb. Hiding for now."));
					this.thumb.gameObject.SetActive(false);
					yield break;
				}
				Texture2D texture = DownloadHandlerTexture.GetContent(webRequest);
	
				this.thumb.Texture(texture, this.title.rectTransform.rect.width, false);
				this.thumb.gameObject.SetActive(true);
			}
		} else {
			this.thumb.gameObject.SetActive(false);
		}
	}

	public void CleanUp () {
		this.thumb.CleanUp();
		this.thumb.gameObject.SetActive(false);
		this.versionAndAuthor.Text(string.Empty);
		this.desc.Text(string.Empty);
		this.fileList.Text(string.Empty);
		this.validation.Text(string.Empty);
		this.title.Text(string.Empty);
	}
}
