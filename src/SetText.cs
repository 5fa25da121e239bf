using System.Collections.Generic;

/// <summary>
/// Text changes gathered on the model thread and applied together on the render thread: each
/// widget added gets its text and is shown, or hidden when show is false.
/// </summary>
public class SetText {
    private readonly List<TextWrapper> wrappers = new List<TextWrapper>();
    private readonly List<string> texts = new List<string>();
    private readonly List<bool> shows = new List<bool>();

    public static SetText Get() {
        return new SetText();
    }

    public SetText Add(TextWrapper wrapper, string text, bool show) {
        wrappers.Add(wrapper);
        texts.Add(text);
        shows.Add(show);
        return this;
    }

    /// <summary>
    /// Queues the changes for the render thread, to be applied after the given delay in seconds
    /// (0 applies them as soon as the render thread runs its queue).
    /// </summary>
    public void DoOnRenderThread(float delay) {
        RenderThread.Do(() => {
            if (delay > 0f) {
                Backbone.instance.StartCoroutine(Utility.DoWithDelay(delay, Apply));
            } else {
                Apply();
            }
        });
    }

    private void Apply() {
        for (int i = 0; i < wrappers.Count; i++) {
            wrappers[i].Text(texts[i]);
            wrappers[i].gameObject.SetActive(shows[i]);
        }
    }
}
