/*
 * Edits the game's JSON data files as a collapsible tree. Load lists every *.data file in the Data
 * folder as a toggle button. Picking a file deserializes it into currentFile and makes one spec
 * button per entry of its objects list, with the id "objects,<index>". Picking a spec clears the
 * editor, then DisplayCollectionElement and DisplayObj walk the object by reflection and build one
 * pooled JsonBox per value, object or collection. boxByObj records each displayed object's box so
 * its children can be parented under it. JsonBox edits change currentFile in place; SaveAndReload
 * then writes it out and calls LoadFile, which rebuilds the view from the saved text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.IO;


/////<summary>
/////We want a collapsable tree view kind of thing that will show our data layed out in json format.
/////For that we need:
///// - A mover, that will route the data depending on type of field or collection
///// - A box, that can show the values layed out
/////</summary>
public class EditMod : LayoutPanel
{
    #region ui

    /// <summary>
    /// Only one file button can be on at a time; the group is created at the end of CreateUI.
    /// </summary>
    private ToggleGroup fileButtonGroup;
    private ObjectPoolContainer fileButtonPool;
    private List<FlatTextToggleButton> currentFileButtons;
    private GridLayoutWrapper fileButtonLayout;
    private GridLayoutWrapper specButtonLayout;
    private ToggleGroup specButtonGroup;
    private ObjectPoolContainer specButtonPool;
    private List<FlatTextToggleButton> currentSpecButtons;
    private ObjectPoolContainer jsonBoxPool;
    private List<JsonBox> currentJsonBoxes;
    private Layout editor;
    private ScrollViewWrapperPanel scrollView;
    /// <summary>
    /// Filled while the tree is built and emptied by ClearEditorArea, so lookups only ever find
    /// boxes from the current view.
    /// </summary>
    private Dictionary<object, JsonBox> boxByObj = new Dictionary<object, JsonBox>(); //Help us find lists/objects from members
    /// <summary>
    /// A fresh object on every LoadFile. JsonBox writes go straight into it until SaveAndReload
    /// saves it.
    /// </summary>
    private DataFile currentFile;
    private string currentFileName;
    /// <summary>
    /// Holds an id such as "objects,3", not a display name. GetSpecCollectionAndListNumber sets it,
    /// and LoadFile uses it to show the same spec again after a reload.
    /// </summary>
    private string currentSpecName;

    #endregion

    #region unity

    /// <summary>
    /// The three pools create their items lazily through the Create methods below. The editor
    /// layout is made the scroll view's scrollable content.
    /// </summary>
    public override void CreateUI()
    {
        base.CreateUI();
        Vertical().DisableChildForceExpandHeight();
        Add<ObjectPoolContainer>(out fileButtonPool)
            .SetCreateMethod(CreateFileButton)
            .Finish();
        currentFileButtons = new List<FlatTextToggleButton>();
        Add<ObjectPoolContainer>(out specButtonPool)
            .SetCreateMethod(CreateSpecButton)
            .Finish();
        currentSpecButtons = new List<FlatTextToggleButton>();
        Add<ObjectPoolContainer>(out jsonBoxPool)
            .SetCreateMethod(CreateJsonBox)
            .Finish();
        currentJsonBoxes = new List<JsonBox>();

        OpenStyle(StyleSheet.SaveLoadTitle);
        Add<TextWrapper>()
            .Text(SS.Get("editMod"))
            .Alignment(TextAlignmentOptions.Midline)
            .Height(66f, false)
            .Finish();
        CloseStyle();
        Add<GridLayoutWrapper>(out fileButtonLayout)
            .CellSize(150, 55)
            .FlexibleHeight(0)
            .Finish();
        Add<BackgroundImage>()
            .FixedHeight(3);
        Add<GridLayoutWrapper>(out specButtonLayout)
            .CellSize(150, 55)
            .FlexibleHeight(0)
            .Finish();
        Add<BackgroundImage>()
            .FixedHeight(3);
            
        Add<ScrollViewWrapperPanel>(out scrollView)
            .AddScrollBar(18)
            .SetScrollSpeed(80)
            .Anchor(UIAnchor.BottomLeft)
            .Finish();

        Add<Layout>(out editor)
            .Vertical()
            .Spacing(20)
            .Padding(20, 38, 20, 20)
            .Anchor(UIAnchor.BottomRight)
            .Finish();

        scrollView.SetScrollableArea(editor.rectTransform);
        //Ensure that the component can't be perceived to have a size of 0 and then have its anchor animations break completely
        editor.contentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;

        fileButtonGroup = fileButtonLayout.gameObject.AddComponent<ToggleGroup>();
        specButtonGroup = specButtonLayout.gameObject.AddComponent<ToggleGroup>();
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Keys 1 to 9 and 0 filter the spec buttons to levels 1 to 10. Holding left shift adds 10, so
    /// shift+3 shows level 13. Nothing happens while the main menu has escape disabled.
    /// </summary>
    void Update()
    {
        if(SingletonPrefab<Backbone>.instance.mainMenu.escapeDisabled) return;

        int holdingShift = 0;
        if(UnityEngine.Input.GetKey(KeyCode.LeftShift)) holdingShift = 10;

        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha1)) ShowSpecsLevel(1 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha2)) ShowSpecsLevel(2 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha3)) ShowSpecsLevel(3 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha4)) ShowSpecsLevel(4 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha5)) ShowSpecsLevel(5 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha6)) ShowSpecsLevel(6 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha7)) ShowSpecsLevel(7 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha8)) ShowSpecsLevel(8 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha9)) ShowSpecsLevel(9 + holdingShift);
        if(UnityEngine.Input.GetKeyDown(KeyCode.Alpha0)) ShowSpecsLevel(10 + holdingShift);
    }

    /// <summary>
    /// First makes every spec button visible, then hides each one whose ObjectSpec has no
    /// unlockable or a different availableLevel. GetSpecCollectionAndListNumber overwrites
    /// currentSpecName as a side effect, so the shown spec's id is saved first and restored
    /// afterwards. Each id is parsed against currentFile, so a file must already be loaded.
    /// </summary>
    private void ShowSpecsLevel(int level)
    {
        string shownSpecName = currentSpecName;
        foreach(FlatTextToggleButton fltb in currentSpecButtons)
        {
            fltb.gameObject.SetActive(true);

            int listNumber;
            object collection, spec;
            GetSpecCollectionAndListNumber(fltb.id, out spec, out collection, out listNumber);
            ObjectSpec os = spec as ObjectSpec;

            if(os.unlockable == null || os.unlockable.availableLevel != level)
            {
                fltb.gameObject.SetActive(false);
            }
        }
        currentSpecName = shownSpecName;
    }

    #endregion

    #region lists

    /// <summary>
    /// Appends one button per file and never empties the list; Dismiss is what clears it before the
    /// next Load. The button id is the bare file name, which LoadFile later appends to the Data
    /// folder path.
    /// </summary>
    public void Load()
    {
        DirectoryInfo info = new DirectoryInfo(Backbone.GAME_DATA_PATH + "Data/");
        FileInfo[] levelFiles = info.GetFiles("*.data");
        
        
        foreach(FileInfo fileInfo in levelFiles)
        {
            FlatTextToggleButton button = fileButtonPool.GetInstance<FlatTextToggleButton>();
            button.rectTransform.SetParent(fileButtonLayout.rectTransform, false);
            button.Text(fileInfo.Name);
            button.id = fileInfo.Name;
            currentFileButtons.Add(button);
        }
    }

    /// <summary>
    /// Pool create method. The handler captures the button itself, so it reads whatever id Load
    /// gives that instance later, even after reuse.
    /// </summary>
    private FlatTextToggleButton CreateFileButton()
    {
        FlatTextToggleButton button;
        OpenStyle(StyleSheet.MainMenu);
        fileButtonLayout.Add<FlatTextToggleButton>(out button)
            .Finish();
        button.SetToggleGroup(fileButtonGroup);
        button.OnValueChanged((bool value) => OnFileSelected(button, value));
        CloseStyle();

        return button;
    }

    /// <summary>
    /// Pool create method for spec buttons. LoadFile reparents each instance into specButtonLayout
    /// when it is used.
    /// </summary>
    private FlatTextToggleButton CreateSpecButton()
    {
        FlatTextToggleButton button;
        OpenStyle(StyleSheet.MainMenu);
        fileButtonLayout.Add<FlatTextToggleButton>(out button)
            .Finish();
        button.SetToggleGroup(specButtonGroup);
        button.OnValueChanged((bool value) => OnSpecSelected(button, value));
        CloseStyle();

        return button;
    }

    #endregion

    /// <summary>
    /// Deselection events (value false) are ignored; only the newly selected file is loaded.
    /// </summary>
    private void OnFileSelected(FlatTextToggleButton button, bool value)
    {
        if(value)
        {
            LoadFile(button.id);
        }
    }

    /// <summary>
    /// The file is always read again from disk. For the same file without forceRefresh, the spec
    /// buttons are kept and the current spec is drawn again against the new currentFile object.
    /// Otherwise the spec buttons are rebuilt, and the editor stays empty until a spec is picked.
    /// Each button id "objects,&lt;counter&gt;" matches that spec's index in currentFile.objects.
    /// </summary>
    private void LoadFile(String name, bool forceRefresh = false)
    {
        ClearEditorArea();

        Debug.Log("Load file " + name);
        currentFile = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(Backbone.GAME_DATA_PATH + "Data/" + name));

        if (currentFileName == name && !forceRefresh)
        {
            if (currentSpecName != null)
                ShowSpec(currentSpecName);
        }
        else
        {
            currentFileName = name;

            
            int counter = 0;
			ClearSpecButtons();
            foreach(ObjectSpec spec in currentFile.objects)
			{
				FlatTextToggleButton button = specButtonPool.GetInstance<FlatTextToggleButton>();
				button.gameObject.SetActive(true);
				button.rectTransform.SetParent(specButtonLayout.rectTransform, false);
				button.Text(spec.GetModifiedId());
				button.id = "objects," + counter;
				currentSpecButtons.Add(button);
				counter++;
			}
        }
    }

    /// <summary>
    /// Only the newly selected spec is drawn; deselection is ignored.
    /// </summary>
    private void OnSpecSelected(FlatTextToggleButton button, bool value)
    {
        if(value)
        {
            ShowSpec(button.id);
        }
    }

    /// <summary>
    /// The spec is shown as an element of its list. The list itself has no box, so
    /// DisplayCollectionElement falls back to the editor as the spec box's parent.
    /// </summary>
    private void ShowSpec(String name)
    {
        ClearEditorArea();
        Debug.Log("Show spec " + name);

        int listNumber;
        object collection, spec;
        GetSpecCollectionAndListNumber(name, out spec, out collection, out listNumber);
        DisplayCollectionElement(collection, spec, listNumber, 0);
    }

    /// <summary>
    /// Takes an id such as "objects,3": it reads the public field "objects" of currentFile by
    /// reflection and returns element 3 of it as an IList. An id without a comma fails at idea[1],
    /// and a non-numeric index fails in int.Parse.
    /// </summary>
    public void GetSpecCollectionAndListNumber(string name, out object spec, out object collection, out int listNumber)
    {
        currentSpecName = name;

        //This format is 'data field' , 'number in the list'
        string[] idea = name.Split(',');
        string fieldName = idea[0];
        listNumber = int.Parse(idea[1]);

        //Get a collection of something, find that thing we want to write to
        collection = currentFile.GetType().GetField(fieldName).GetValue(currentFile);
        spec = ((IList) collection)[listNumber];
    }

    #region serialisation

    /// <summary>
    /// Draws a value reached through a field of parent and recurses into its contents. Each call
    /// increases depth, and anything past 10 levels is skipped with a warning. parent must already
    /// have a box in boxByObj unless it is null, in which case the box goes under the editor root.
    /// </summary>
    private void DisplayObj(object obj, object parent, FieldInfo fieldInfoOfParent, int depth)
    {
        depth++;
        if(depth > 10)
        {
            
            Debug.LogWarning("Reached max depth");
            return;
        }

        JsonBox box = jsonBoxPool.GetInstance<JsonBox>();
        currentJsonBoxes.Add(box);
        boxByObj[obj] = box;

        Layout layoutParent = parent == null ? editor : boxByObj[parent];
        box.rectTransform.SetParent(layoutParent.rectTransform, false);

        // Maps get only a heading. The early return leaves them without write info, so no delete
        // button is shown.
        if(obj is MapSpec)
        {
            box.Text(fieldInfoOfParent.Name + " : { (Map editing not currently supported)", null);
            return;
        }

        // This type is tested before the ValueType branch so that its x, y and z are listed as
        // child rows, each writable back into the vector.
        if(obj is SerializableVector3)
        {
            SerializableVector3 vector = (SerializableVector3)obj;
            box.Text(fieldInfoOfParent.Name + " : {", null);
            DisplayObj(vector.x, obj, typeof(SerializableVector3).GetField("x"), depth);
            DisplayObj(vector.y, obj, typeof(SerializableVector3).GetField("y"), depth);
            DisplayObj(vector.z, obj, typeof(SerializableVector3).GetField("z"), depth);
        }
        else if(obj is ValueType || obj is string)
        {
            box.Text(fieldInfoOfParent.Name, obj);
            box.SetWriteInfo(fieldInfoOfParent, parent);
        }
        else if(obj is IDictionary)
        {
            box.Text(fieldInfoOfParent.Name + " : {", null);
            IDictionary dic = ((IDictionary) obj);
            foreach(var key in dic.Keys)
            {
                DisplayCollectionElement(dic[key], dic, key, depth);
            }
        }
        else if(obj is IEnumerable)
        {
            box.Text(fieldInfoOfParent.Name + " : [", null);
            IEnumerable enumerable = obj as IEnumerable;
            int iter = 0;
            foreach(var item in enumerable)
            {
                DisplayCollectionElement(item, obj, iter, depth);
                iter++;
            }
        }
        else
        {
            // Only a caller passing no field gets a bare brace; the other branches read
            // fieldInfoOfParent.Name without this check.
            if(fieldInfoOfParent == null)
                box.Text("{", null);
            else
                box.Text(fieldInfoOfParent.Name + " : {", null);
            box.SetupAddFieldButton(obj);
            box.SetWriteInfo(fieldInfoOfParent, parent);
            // Only public fields without JsonIgnore are shown, and null or default values are
            // skipped. Those skipped fields are what the box's add button offers.
            FieldInfo[] fields = obj.GetType().GetFields().Where(f => !Attribute.IsDefined(f, typeof(JsonIgnoreAttribute)) && f.IsPublic).ToArray();
            foreach(FieldInfo field in fields)
            {
                object value = field.GetValue(obj);
                if(value == null || value.IsDefault())
                    continue;
                DisplayObj(value, obj, field, depth);
            }
        }
    }

    /////<summary>
    /////This is a modification of Display obj, so
    /////collections can display their members by index,
    /////rather than by the field name
    /////</summary>
    private void DisplayCollectionElement(object obj, object collection, object key, int depth)
    {
        depth++;
        if(depth > 10)
        {
            Debug.LogWarning("Reached max depth");
            return;
        }

        JsonBox box = jsonBoxPool.GetInstance<JsonBox>();
        currentJsonBoxes.Add(box);
        boxByObj[obj] = box;

        Layout layoutParent = collection == null || !boxByObj.ContainsKey(collection) ? editor : boxByObj[collection];
        box.rectTransform.SetParent(layoutParent.rectTransform, false);

        // Elements of this type get only a heading and no child rows.
        if(obj is SerializableVector3)
        {
            box.Text(key + " : { (Collections of Vector3 are not currently supported)", null);
        }
        else if(obj is ValueType || obj is string) //The object type
        {
            box.Text(key + "", obj);
            box.SetCollectionInfo(key, collection, obj);
        }
        else if(obj is IDictionary)
        {
            box.Text(key + " : {", null);
            IDictionary dic = obj as IDictionary;
            foreach(var dicKey in dic.Keys)
            {
                DisplayCollectionElement(dic[dicKey], dic, dicKey, depth);
            }
        }
        else if(obj is IEnumerable)
        {
            box.Text(key + " : [", null);
            IEnumerable enumerable = obj as IEnumerable;
            int iter = 0;
            foreach(var item in enumerable)
            {
                DisplayCollectionElement(item, obj, iter, depth);
                iter++;
            }
        }
        else
        {
            // Objects held in a collection also get collection info, so whole list entries such as
            // specs can be duplicated or removed. Their fields are then drawn through DisplayObj.
            box.Text(key + " : {", null);
            box.SetCollectionInfo(key, collection, obj);
            box.SetupAddFieldButton(obj);
            FieldInfo[] fields = obj.GetType().GetFields().Where(f => !Attribute.IsDefined(f, typeof(JsonIgnoreAttribute)) && f.IsPublic).ToArray();
            foreach(FieldInfo field in fields)
            {
                object value = field.GetValue(obj);
                if(value == null || value.IsDefault())
                    continue;
                DisplayObj(value, obj, field, depth);
            }
        }
    }

    #endregion

    /// <summary>
    /// Does nothing until a file has been loaded. The file is written with indented JSON and
    /// Model.SETTINGS, then LoadFile rebuilds the view. forceRefresh rebuilds the spec buttons, for
    /// when the list of specs has changed.
    /// </summary>
    internal void SaveAndReload(bool forceRefresh = false)
    {
        if(currentFileName != null)
        {
            string path = Backbone.GAME_DATA_PATH + "Data/" + currentFileName;
            Debug.Log("Saving file out to: {0}".Insert(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(currentFile, Newtonsoft.Json.Formatting.Indented, Model.SETTINGS));
            LoadFile(currentFileName, forceRefresh);
        }
    }

    /// <summary>
    /// Each box is reset before it returns to the pool so a reused box carries no old write target.
    /// The map is emptied so objects from the previous view cannot become parents.
    /// </summary>
    private void ClearEditorArea()
    {
        foreach(var item in currentJsonBoxes)
        {
            item.Clear();
            jsonBoxPool.ReturnToPool(item);
        }
        currentJsonBoxes.Clear();
        boxByObj.Clear();
    }

    /// <summary>
    /// New boxes are created under the editor and reparented by the Display methods. The three
    /// styles close in reverse of the order they opened.
    /// </summary>
    private JsonBox CreateJsonBox()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.MainMenu);
        OpenStyle(StyleSheet.JsonBox);
        
        JsonBox jsonBox;

        editor.Add<JsonBox>(out jsonBox)
            .Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return jsonBox;
    }

    /// <summary>
    /// Resetting currentFileName makes the next LoadFile of any file rebuild its spec buttons.
    /// </summary>
    public override void Dismiss()
    {
        foreach(FlatTextToggleButton fltb in currentFileButtons)
        {
            fileButtonPool.ReturnToPool(fltb);
        }
        ClearSpecButtons();
        currentFileName = null;
        currentFileButtons.Clear();

        foreach(JsonBox jsonBox in currentJsonBoxes)
        {
            jsonBoxPool.ReturnToPool(jsonBox);
        }
        currentJsonBoxes.Clear();
    }

    /// <summary>
    /// Used when a different file is loaded, so the old file's ids cannot be clicked against the
    /// new currentFile.
    /// </summary>
    private void ClearSpecButtons()
    {
        foreach(FlatTextToggleButton fltb in currentSpecButtons)
        {
            specButtonPool.ReturnToPool(fltb);
        }
        currentSpecButtons.Clear();
    }
}
