/*
 * Shows one 55-unit-high horizontal row with an animal's portrait and name, the portrait and name
 * of whatever hosts it, and a sticker grid. SetAnimal only stores the animal. UpdateValues builds
 * a RowData snapshot on the model thread, compares it with the last snapshot, and pushes values to
 * the widgets on the render thread only when they differ. When there is no host, the host slots
 * are hidden through canvas alpha rather than deactivated.
 */
using UnityEngine;
using JetBrains.Annotations;
using UnityEngine.UI;
using System;
using TMPro;

public class AnimalRow : LayoutPanel
{
    ObjectButton portrait;
    TextWrapper animalName;

    ObjectButton tankPortrait;
    TextWrapper tankName;

    StickerGrid stickerGrid;

    ObjectData currentAnimal;
    RowData oldData;

    float height;

    public override void CreateUI()
    {
        base.CreateUI();
        Horizontal().Height(55, false);
        // The AnimalRow style stays open across every child and is closed by the last CloseStyle
        // in this method. Portrait is opened and closed around each portrait button only, so the
        // opens and closes must stay paired.
        OpenStyle(StyleSheet.AnimalRow);
        OpenStyle(StyleSheet.Portrait);
        Add(out portrait, null).RemoveText().SetMaskable().Width(55).Finish();
        CloseStyle();
        Add(out animalName, null).Margin(6, 0, 0, 0).Alignment(TextAlignmentOptions.MidlineLeft).Width(200).Finish();
        OpenStyle(StyleSheet.Portrait);
        Add(out tankPortrait, null).RemoveText().SetMaskable().Width(55).Finish();
        CloseStyle();
        Add(out tankName, null).Margin(6, 0, 0, 0).Alignment(TextAlignmentOptions.MidlineLeft).Width(160).Finish();
        // The very large flexible width makes the sticker grid take all space left after the fixed
        // columns of 55, 200, 55 and 160.
        Add(out stickerGrid, null).FlexibleWidth(10000).Finish();
        CloseStyle();
        height = UIKit.ScaleYDimension(55);
    }
    public override void Style()
    {
        OpenStyle(StyleSheet.AnimalRowBackground);
        base.Style();
        CloseStyle();
    }

    public void SetAnimal(ObjectData o)
    {
        currentAnimal = o;
    }

    public void UpdateValues()
    {
        // The field is copied so the model-thread closure uses the animal set at call time, even
        // if SetAnimal runs again before the closure executes.
        var cachedAnimal = currentAnimal;
        ModelThread.Do(() =>
        {
            RowData newData = new RowData(cachedAnimal);
            // oldData starts null and RowData.Equals returns false for null, so the first call
            // always renders. After that, an unchanged snapshot queues no render work.
            if (!newData.Equals(oldData))
            {
                oldData = newData;
                RenderThread.Do(() =>
                {
                    portrait.SetData(newData.portraitData);
                    animalName.Text(newData.portraitData.name);

                    // Hiding by alpha keeps the host columns in the layout, so the sticker grid
                    // does not move between rows with and without a host.
                    if (newData.tankData != null)
                    {
                        tankPortrait.canvasGroup.alpha = 1;
                        tankPortrait.SetData(newData.tankData);
                        tankName.Text(newData.tankData.name);
                        tankName.canvasGroup.alpha = 1;
                    }
                    else
                    {
                        tankPortrait.canvasGroup.alpha = 0;
                        tankName.canvasGroup.alpha = 0;
                    }
                });
            }
        });





    }

    void Update()
    {
        if (IsOnScreen())
        {
            canvasGroup.alpha = 1;
        }
        else
        {
            canvasGroup.alpha = 0;
        }
    }

    bool IsOnScreen()
    {
        return false;
    }

    public class RowData : IEquatable<RowData>
    {
        public ObjectButton.Data portraitData;
        public ObjectButton.Data tankData;

        /// <summary>
        /// Both o and o.hosting must be non-null. tankData stays null when hosting has no
        /// hostObject, which is what UpdateValues checks to hide the host slots.
        /// </summary>
        public RowData(ObjectData o)
        {
            portraitData = new ObjectButton.Data(o);
            tankData = o.hosting.hostObject == null ? null : new ObjectButton.Data(o.hosting.hostObject);
        }

        public bool Equals(RowData other)
        {
            if (other == null)
                return false;

            return 
                object.Equals(portraitData, other.portraitData) &&
                object.Equals(tankData, other.tankData);
        }

        /// <summary>
        /// Starts at 17 and folds in each part as result * 23 + hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 17;
            result = result * 23 + portraitData.GetHashCode();
            result = result * 23 + tankData.GetHashCode();
            return result;
        }
    }
}
