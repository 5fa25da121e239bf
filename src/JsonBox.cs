/*
 * One row of the data editor tree, showing a field or collection entry with an optional editable
 * value and buttons to duplicate, delete or add a field. EditMod fills a row with Text, then
 * either SetWriteInfo to target a field of a parent object or SetCollectionInfo to target a slot
 * in a collection, plus SetupAddFieldButton for objects. Clicking a value row swaps the label for
 * an input. When editing ends, the text is converted back to the value's type and written to its
 * target. Every change ends with the mod manager tab's SaveAndReloadEditTab, which saves the file
 * and rebuilds all rows, and Clear resets a row before it is reused.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Newtonsoft.Json;
using System.Reflection;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class JsonBox : LayoutPanel, IPointerClickHandler
{
    #region state

    /// <summary>
    /// Runtime type of the shown value, used to deserialize edited text back into the same type.
    /// </summary>
    private Type type;
    private FieldInfo fieldInfoToWrite;
    /// <summary>
    /// When set, OnChange and Delete write through fieldInfoToWrite and ignore any collection info.
    /// </summary>
    private object objToWrite;
    /// <summary>
    /// A list index (an int boxed from EditMod's counter) or a dictionary key.
    /// </summary>
    private object collectionKey;
    private object collection;
    /// <summary>
    /// Stays null for object and collection headings, which makes OnPointerClick ignore clicks on
    /// them.
    /// </summary>
    private string valueString;
    /// <summary>
    /// Kept so a HashSet entry can be removed before its replacement is added, since sets have no
    /// index to write to.
    /// </summary>
    private object oldValue;
    private object objectToDuplicate;
    private object fieldAddObject;

    #endregion

    #region ui

    private FlatTextButton duplicateButton;
    private FlatTextButton deleteButton;
    private FlatTextButton addField;
    private TextWrapper fieldName;
    private TextWrapper placeholder;
    private InputWrapper input;

    #endregion

    #region unity

    /// <summary>
    /// All three buttons and the input start hidden, and each setup call shows only the buttons it
    /// supports. The placeholder label shows the value until the row is clicked.
    /// </summary>
    public override void CreateUI()
    {
        base.CreateUI();

        Vertical()
            .DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth()
            .Padding(30, 0, 0, 0);

        Add<Layout>()
            .Horizontal()
            .DisableChildForceExpandHeight()
            .DisableChildForceExpandWidth()
            .Height(30, false)
            .OpenStyle(StyleSheet.ReverseButton)

            .Add<FlatTextButton>(out duplicateButton)
                .Text("+")
                .OnClick(Duplicate)
                .Anchor(UIAnchor.CenterLeft, false)
                .Width(20)
                .Finish()
            .Add<FlatTextButton>(out deleteButton)
                .Text("-")
                .OnClick(ConfirmDelete)
                .Anchor(UIAnchor.CenterLeft, false)
                .Width(20)
                .Finish()

            .OpenStyle(StyleSheet.AddFieldButton)
                .Add<FlatTextButton>(out addField)
                    .Text("add")
                    .OnClick(ShowFieldDropdown)
                    .Anchor(UIAnchor.CenterLeft, false)
                    .Width(40)
                    .Finish()
                .CloseStyle()
            .CloseStyle()

            .Add<TextWrapper>(out fieldName)
                .Alignment(TextAlignmentOptions.MidlineLeft)
                .Height(30, false)
                .Width(400)
                .Finish()

            .Add<InputWrapper>(out input)
                .OnFinished(OnChange)
                .Alignment(TextAlignmentOptions.MidlineLeft)
                .Height(30, false)
                .Width(400)
                .Finish()

            .Add<TextWrapper>(out placeholder)
                .Alignment(TextAlignmentOptions.MidlineLeft)
                .Height(30, false)
                .Width(400)
                .Finish()
            .Finish();

        input.gameObject.SetActive(false);

        duplicateButton.gameObject.SetActive(false);
        deleteButton.gameObject.SetActive(false);
        addField.gameObject.SetActive(false);
    }

    public override void Style()
    {
        base.Style();
    }

    #endregion

    #region commands

    /// <summary>
    /// Must run before pool reuse, because Text with a null value leaves valueString and type
    /// unchanged.
    /// </summary>
    public JsonBox Clear()
    {
        type = null;
        fieldInfoToWrite = null;
        objToWrite = null;
        collectionKey = null;
        collection = null;
        valueString = null;
        oldValue = null;
        objectToDuplicate = null;
        fieldAddObject = null;

        duplicateButton.gameObject.SetActive(false);
        deleteButton.gameObject.SetActive(false);
        addField.gameObject.SetActive(false);
        placeholder.Text(string.Empty);
        input.gameObject.SetActive(false);
        placeholder.gameObject.SetActive(true);

        return this;
    }

    public JsonBox SetWriteInfo(FieldInfo fi, object obj)
    {
        fieldInfoToWrite = fi;
        objToWrite = obj;
        deleteButton.gameObject.SetActive(true);
        return this;
    }

    internal void SetCollectionInfo(object collectionKey, object collection, object objectItself)
    {
        this.collection = collection;
        this.collectionKey = collectionKey;
        objectToDuplicate = objectItself;
        duplicateButton.gameObject.SetActive(true);
        deleteButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Counts public, non-JsonIgnore fields that are null or default; the value variable is reused
    /// inside the predicate. For example, an object with five such fields of which three are set
    /// gives 2, so the add button is shown and later offers those two fields.
    /// </summary>
    public void SetupAddFieldButton(object objectItself)
    {
        object value = null;
        int emptyFields = objectItself.GetType().GetFields().Where(f =>
            !Attribute.IsDefined(f, typeof(JsonIgnoreAttribute))
            && f.IsPublic
            && ((value = f.GetValue(objectItself)) == null || value.IsDefault())
        ).Count();

        if(emptyFields > 0)
        {
            fieldAddObject = objectItself;
            addField.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Strings are shown as they are, and other values as JSON, so true appears as "true" and 5 as
    /// "5". A null value leaves the row as a heading with no editable value.
    /// </summary>
    public JsonBox Text(string fieldName, object value)
    {
        this.fieldName.Text(fieldName + " : ");

        if(value != null)
        {
            type = value.GetType();
            if(value is string)
            {
                valueString = value.ToString();
            }
            else
            {
                valueString = JsonConvert.SerializeObject(value);
            }

            placeholder.Text(valueString);
            oldValue = value;
        }

        return this;
    }

    #endregion

    #region event listeners

    /// <summary>
    /// Unchanged text only swaps the label back, with no save. String rows take the text verbatim;
    /// other values are parsed as JSON into type, so "12" on an int row gives 12. Text that cannot
    /// be parsed throws before anything is written to the data.
    /// </summary>
    private void OnChange(string newText)
    {
        if(newText == placeholder.text.text)
        {
            placeholder.gameObject.SetActive(true);
            input.gameObject.SetActive(false);
            return;
        }

        placeholder.Text(newText);

        object newValue;
        if(oldValue is string)
        {
            newValue = newText;
        }
        else
        {
            newValue = JsonConvert.DeserializeObject(newText, type);
        }
        
        // A field target wins. For lists the key is cast to int, and for HashSet the old element
        // is removed and the new one added through reflection.
        if(objToWrite != null)
        {
            fieldInfoToWrite.SetValue(objToWrite, newValue);
        }
        else if(collection != null)
        {
            if(collection is IDictionary)
                (collection as IDictionary)[collectionKey] = newValue;
            else if(collection is IList)
                (collection as IList)[(int) collectionKey] = newValue;
            else if(collection.GetType().IsGenericType && collection.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                collection.GetType().GetMethod("Remove").Invoke(collection, new object[] { oldValue });
                collection.GetType().GetMethod("Add").Invoke(collection, new object[] { newValue });
            }
        }

        // Saving reloads the file and rebuilds every row, this one included.
        SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab();
    }
    #endregion

    /// <summary>
    /// Only rows that were given a value switch to the input, which is pre-filled with the shown
    /// text.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if(this.valueString != null)
        {
            placeholder.gameObject.SetActive(false);
            input.gameObject.SetActive(true);
            input.Select();
            input.Text(this.valueString);
        }
    }

    /// <summary>
    /// Deep copy by a JSON round trip with Model.SETTINGS, so the copy shares no references with
    /// the original. For a list, the copy is appended at the end.
    /// </summary>
    private void Duplicate()
    {
        object noIdYet = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(objectToDuplicate,
                                Newtonsoft.Json.Formatting.Indented, Model.SETTINGS),
                                objectToDuplicate.GetType());

        if(collection is IDictionary)
        {

        }
        else if(collection is IList)
        {
            (collection as IList).Add(noIdYet);
        }
        else if(collection.GetType().IsGenericType)
        {
            if(collection.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
            {

            }
        }

        // When the copy is an ISpec, a forced refresh rebuilds the spec buttons so the new entry
        // gets its own button.
        SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(typeof(ISpec).IsAssignableFrom(objectToDuplicate.GetType())); //The files wants to reload so it correctly adds new id
    }

    /// <summary>
    /// Deletion only happens through the dialog's delete button; cancel has no action.
    /// </summary>
    private void ConfirmDelete()
    {
        OpenStyle(StyleSheet.Global);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.ConfirmationDialog);

        ConfirmationDialog dialog;
        SingletonPrefab<Backbone>.instance.mainMenu.Add<ConfirmationDialog>(out dialog)
            .Title(SS.Get("confirmDelete"))
            .Text(SS.Get("confirmDeleteText"))
            .FlatTextButton(SS.Get("cancel"), null)
            .FlatTextButton(SS.Get("delete"), () => Delete(), true)
            .Finish();
        
        CloseStyle();
        CloseStyle();
        CloseStyle();
    }

    /// <summary>
    /// For a field row, the field is set to its type's default from GetDefault. The Display methods
    /// skip default values, so after the reload the row is gone and the field reappears in the add
    /// dropdown. Collection rows are removed by dictionary key, by list index, or by their old
    /// value for a HashSet.
    /// </summary>
    private void Delete()
    {
        if(objToWrite != null) //Set to default
        {
            fieldInfoToWrite.SetValue(objToWrite, fieldInfoToWrite.FieldType.GetDefault());
            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab();
        }
        else
        {
            if(collection is IDictionary)
                (collection as IDictionary).Remove(collectionKey);
            else if(collection is IList)
                (collection as IList).RemoveAt((int) collectionKey);
            else if(collection.GetType().IsGenericType && collection.GetType().GetGenericTypeDefinition() == typeof(HashSet<>))
                collection.GetType().GetMethod("Remove").Invoke(collection, new object[] { oldValue });

            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab(typeof(ISpec).IsAssignableFrom(objectToDuplicate.GetType())); //The files wants to reload so it correctly removes defaults
        }
    }

    /// <summary>
    /// The callback is set before the menu opens. It hides the menu, looks up the chosen field by
    /// name (d.id), and fills it with a non-default value so the row appears after the reload.
    /// Value types get JSON "1", so an int becomes 1; a type that cannot take it throws with its
    /// type name. Strings get "temp", and other types need a public parameterless constructor for
    /// Activator.CreateInstance.
    /// </summary>
    private void ShowFieldDropdown()
    {
        SingletonPrefab<Backbone>.instance.dropdownAtHand.SetOnSelected(d =>
        {
            SingletonPrefab<Backbone>.instance.dropdownAtHand.gameObject.SetActive(false);
            FieldInfo uninitField = fieldAddObject.GetType().GetField(d.id);
            if(uninitField.FieldType.IsValueType)
            {
                //Initialise with something obviously bogus
                try
                {
                    uninitField.SetValue(fieldAddObject, JsonConvert.DeserializeObject("1", uninitField.FieldType));
                }
                catch(Exception)
                {
                    throw new Exception("Could not deserialize '1' to this value type. Type = " + uninitField.FieldType.ToString());
                }
            }
            else if(uninitField.FieldType == typeof(string))
            {
                uninitField.SetValue(fieldAddObject, "temp");
            }
            else
            {
                uninitField.SetValue(fieldAddObject, Activator.CreateInstance(uninitField.FieldType));
            }
            SingletonPrefab<Backbone>.instance.mainMenu.modManagerTab.SaveAndReloadEditTab();
        });

        // The options are the same null or default fields that SetupAddFieldButton counted, listed
        // by field name.
        System.Collections.Generic.List<DropdownData> options = new System.Collections.Generic.List<DropdownData>();

        //Now go through all fields with null values to let you add things in
        FieldInfo[] fields = fieldAddObject.GetType().GetFields().Where(f => !Attribute.IsDefined(f, typeof(JsonIgnoreAttribute)) && f.IsPublic).ToArray();
        foreach(FieldInfo field in fields)
        {
            object value = field.GetValue(fieldAddObject);
            if(value == null || value.IsDefault())
            {
                String name = field.Name;
                options.Add(new DropdownData(name, name));
            }
        }

        SingletonPrefab<Backbone>.instance.dropdownAtHand.SetOptions(options);
        // Called after SetOptions so that the "Add..." label replaces the empty selection that
        // SetOptions sets.
        SingletonPrefab<Backbone>.instance.dropdownAtHand.SetCurrentDropdownData(new DropdownData("Add...", "Add..."));
    }
}
