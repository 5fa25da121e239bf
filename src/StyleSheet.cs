/*
 * Builds the game's named UIStyle objects from one fixed palette of sixteen colours. The static
 * constructor calls Init, which assigns a fresh UIStyle to each public field, and Block and
 * TextBlock turn palette colours into the ColorBlock values that button, icon and text states use.
 * Global is the base layer with a full set of values, and the named styles below set only the few
 * values they change. Calling Init again replaces every field with new instances, so any code that
 * kept a reference to an earlier UIStyle still holds the old object and its old values.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's named styles. A window opens the styles it wants (UIKit.OpenStyle or a widget's
/// OpenStyle) around the widgets it adds; each style sets only the values it changes, over Global.
/// The values are plain font sizes, colours and text settings.
/// </summary>
public static class StyleSheet {
    // The palette.
    static readonly Color text = new Color(0.94f, 0.96f, 0.98f);
    /// <summary>
    /// Secondary text for subtitles, details and hints. It is darker and bluer than text so it
    /// reads as less important.
    /// </summary>
    static readonly Color textDim = new Color(0.62f, 0.7f, 0.78f);
    /// <summary>
    /// Panel backgrounds use an alpha of 0.95, so a little of what lies behind a window shows
    /// through. panelDark below has the same alpha.
    /// </summary>
    static readonly Color panel = new Color(0.11f, 0.16f, 0.22f, 0.95f);
    static readonly Color panelDark = new Color(0.07f, 0.1f, 0.14f, 0.95f);
    /// <summary>
    /// bar and barDark are used only by BackgroundBarTop and BackgroundBarBottom in this file.
    /// </summary>
    static readonly Color bar = new Color(0.12f, 0.45f, 0.4f);
    static readonly Color barDark = new Color(0.05f, 0.2f, 0.22f);
    /// <summary>
    /// The three button colours are the normal, hover and pressed states that most Block calls
    /// below pass, in that order.
    /// </summary>
    static readonly Color button = new Color(0.16f, 0.24f, 0.32f);
    static readonly Color buttonHover = new Color(0.22f, 0.33f, 0.44f);
    static readonly Color buttonDown = new Color(0.1f, 0.16f, 0.22f);
    /// <summary>
    /// accent is Global's toggleOnColor. It is also reused as a highlight colour for icons, lines
    /// and buttons in the styles below.
    /// </summary>
    static readonly Color accent = new Color(0.2f, 0.6f, 0.8f);
    static readonly Color gold = new Color(0.95f, 0.78f, 0.3f);
    static readonly Color good = new Color(0.4f, 0.85f, 0.45f);
    static readonly Color goodDark = new Color(0.15f, 0.45f, 0.2f);
    static readonly Color bad = new Color(0.9f, 0.35f, 0.3f);
    static readonly Color badDark = new Color(0.5f, 0.15f, 0.12f);
    /// <summary>
    /// A fully transparent colour. As a button's normal colour it makes the button invisible until
    /// hovered or pressed. Its disabled colour stays transparent as well, because Block halves an
    /// alpha of 0.
    /// </summary>
    static readonly Color clear = new Color(0f, 0f, 0f, 0f);

    /// <summary>
    /// These fields are null until Init runs. The static constructor makes sure Init has run before
    /// any of them is read.
    /// </summary>
    public static UIStyle Global, MainMenu, MainMenuTabs, MainMenuButtons, BackgroundBarTop,
        BackgroundBarBottom, GameUI, Window, WindowTopLine, TitleBar, TitleBarCheckBox, ObjectivesTitleBar,
        WindowTabs, DismissButton, ConfirmationDialog, ConfirmationDialogMainBackground,
        ConfirmationDialogButtons, TransitionScreen, LoadingScreen, LoadingScreenSubText, DiagnosticUI,
        Credits, AllCaps, BestFit, NoWrap, MiniTitle, MiniMiniTitle, DarkerBackground, OutlineButton,
        CancelButton, ReverseButton, InfoButton, CheckBox, ModCheckbox, CollapsibleHeading, ContextMenu,
        InfoBubble, TaskBubble, TaskProgressBar, MoodBar, SkillBar, TalentBar, FloatText, DayAnnouncerText,
        NotificationStyle, CurrentTaskText, PortraitBar, Portrait, BuildWindow, GameBarButtons,
        ExitFromZoneTool, ZoneButton, ObjectButton, ItemCountButton, ContentsGridButtons,
        ObjectGridBackground, ObjectWindowName, ObjectWindowType, ResearchObjectButton, ResearchNextButton,
        ResearchRankTab, ResearchWindowBackground, AlreadyUnlockedSpacer, NewlyAvailableItems,
        AvailableAtNextRank, RankText, RankTextRankUp, RatingText, RatingTextRankUp, RankUpButton,
        RankUpScrollBar, StaffTitle, StaffSubTitle, StaffDesc, StaffSalary, StaffSalaryInWindow,
        StaffContentBackground, StaffRowBackground, HireButton, FireButton, HireTabBottomBar, LevelUpText,
        AnimalRow, AnimalRowBackground, AnimalCount, FoodChart, ChangeHoverStatColumns, LikesDislikes, Likes,
        Dislikes, StickerItem, VendingMachinePriceText, VendingMachinePriceToggle, NextTalk, ItemOrder,
        ObjectiveRow, ObjectiveToggle, LedgerWindowStyle, LedgerTable, LedgerRow, LedgerDivider,
        LedgerToggles, CashflowText, DaySummaryTableBackground, DaySummaryTableHighlight,
        MessageAreaBackground, MessageListBackground, MessageListRow, MessageListToggleButtons, MessageText,
        MessageReply, MessageChosenReply, MessageCloseButton, MessageDeleteButton, OptionsMenuLabels,
        OptionsDropdown, OptionsSlider, KeyAssignmentEscapeTooltip, WindowDropdown,
        WindowDropdownButtonBackground, WindowDropdownScrollbar, SaveLoadTitle, SaveItem, SaveTitleText,
        SaveDetailsText, DeleteSaveButton, DifficultyTitle, DifficultyButtons, SandboxButton, ModItem,
        ModTitleText, ModInfoMainText, ModUnoptimisedIcon, ToggleAllModsButton, UploadToWorkshop,
        AddFieldButton, JsonBox, DragLine, AccessoryToggle;


    /// <summary>
    /// C# runs a static constructor once, before the first access to any StyleSheet member, so
    /// every style exists by the time a widget asks for one.
    /// </summary>
    static StyleSheet() {
        Init();
    }

    // Makes every style afresh.
    public static void Init() {
        // The base style. It sets font size 20, the main text colour for plain and stateful text,
        // the panel background, the standard button and icon colour blocks, and accent as the
        // colour of toggles and fills that are on.
        Global = new UIStyle {
            fontSize = 20,
            fontColor = text,
            fontColorBlock = TextBlock(text),
            backgroundColor = panel,
            buttonColorBlock = Block(button, buttonHover, buttonDown),
            iconColorBlock = TextBlock(text),
            toggleOnColor = accent
        };
        // A style that sets only fontSize leaves every other value to Global or to whichever style
        // is open beneath it.
        MainMenu = new UIStyle { fontSize = 26 };
        MainMenuTabs = new UIStyle { backgroundColor = panel };
        // The normal colour is clear, so these main menu buttons show only their text until the
        // mouse is over them.
        MainMenuButtons = new UIStyle { fontSize = 28, buttonColorBlock = Block(clear, buttonHover, buttonDown) };
        BackgroundBarTop = new UIStyle { backgroundColor = bar };
        BackgroundBarBottom = new UIStyle { backgroundColor = barDark };
        GameUI = new UIStyle { fontSize = 18 };
        Window = new UIStyle { backgroundColor = panel };
        WindowTopLine = new UIStyle { backgroundColor = accent };
        // Title bars combine a larger all-caps font with the darker panel colour, so they stand
        // out from the window body in the Window style's panel colour.
        TitleBar = new UIStyle { fontSize = 26, allCaps = true, backgroundColor = panelDark };
        TitleBarCheckBox = new UIStyle { fontSize = 16 };
        ObjectivesTitleBar = new UIStyle { fontSize = 24, allCaps = true, backgroundColor = panelDark };
        WindowTabs = new UIStyle {
            fontSize = 18,
            allCaps = true,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        // The dismiss icon is in the text colour normally and turns to the bad colour on hover.
        // selectedColor does the same, because Block copies the hover colour into it.
        DismissButton = new UIStyle { iconColorBlock = Block(text, bad, buttonDown) };
        ConfirmationDialog = new UIStyle { fontSize = 22 };
        ConfirmationDialogMainBackground = new UIStyle { backgroundColor = panel };
        ConfirmationDialogButtons = new UIStyle { fontSize = 20, allCaps = true };
        TransitionScreen = new UIStyle { backgroundColor = Color.black };
        LoadingScreen = new UIStyle { fontSize = 40, backgroundColor = Color.black };
        LoadingScreenSubText = new UIStyle { fontSize = 18, fontColor = textDim };
        DiagnosticUI = new UIStyle { fontSize = 16, fontColor = good };
        Credits = new UIStyle { fontSize = 30 };
        AllCaps = new UIStyle { allCaps = true };
        BestFit = new UIStyle { bestFit = true };
        NoWrap = new UIStyle { wordWrap = false };
        MiniTitle = new UIStyle { fontSize = 18, allCaps = true, fontColor = accent, backgroundColor = accent };
        MiniMiniTitle = new UIStyle { fontSize = 15, fontColor = textDim };
        DarkerBackground = new UIStyle { backgroundColor = panelDark };
        OutlineButton = new UIStyle { buttonColorBlock = Block(clear, buttonHover, buttonDown) };
        CancelButton = new UIStyle { buttonColorBlock = Block(button, buttonHover, buttonDown), fontColor = bad };
        // This inverts Global: the button is light, in text, and its font is dark, in panelDark.
        // The font's colour block is also built from panelDark so the label stays dark in every
        // state.
        ReverseButton = new UIStyle {
            buttonColorBlock = Block(text, textDim, buttonDown),
            fontColor = panelDark,
            fontColorBlock = TextBlock(panelDark)
        };
        InfoButton = new UIStyle { iconColorBlock = TextBlock(accent) };
        // A check box draws its mark in the text colour on the darker panel and uses accent when
        // checked.
        CheckBox = new UIStyle {
            iconColorBlock = TextBlock(text),
            backgroundColor = panelDark,
            toggleOnColor = accent
        };
        ModCheckbox = new UIStyle { iconColorBlock = TextBlock(text), backgroundColor = panelDark };
        CollapsibleHeading = new UIStyle {
            fontSize = 18,
            allCaps = true,
            iconColorBlock = Block(textDim, text, buttonDown)
        };
        ContextMenu = new UIStyle { fontSize = 18, buttonColorBlock = Block(panelDark, buttonHover, buttonDown) };
        // StaffTooltip opens this style around its whole layout in CreateUI and again in Style, so
        // the tooltip's font size 16 and panel background come from here.
        InfoBubble = new UIStyle { fontSize = 16, backgroundColor = panel };
        TaskBubble = new UIStyle { fontSize = 16, backgroundColor = panel };
        TaskProgressBar = new UIStyle { toggleOnColor = good, backgroundColor = panelDark };
        MoodBar = new UIStyle { toggleOnColor = good, backgroundColor = panelDark };
        // SkillBar.Style reads toggleOnColor for the filled segments and backgroundColor for the
        // empty ones, and these are the two colour values this style sets. Bonus segments use the
        // fill colour shifted by AddHSV(0, -0.4, 0.1), so accent here yields a paler accent.
        SkillBar = new UIStyle { fontSize = 16, toggleOnColor = accent, backgroundColor = panelDark };
        // This differs from SkillBar only in its fill colour, gold instead of accent. A bar drawn
        // with it therefore shows gold segments and paler gold bonus segments.
        TalentBar = new UIStyle { fontSize = 16, toggleOnColor = gold, backgroundColor = panelDark };
        // This style sets only a font colour block, whose normal, highlighted and pressed entries
        // are text, good and bad. It sets no plain fontColor.
        FloatText = new UIStyle { fontSize = 24, fontColorBlock = Block(text, good, bad) };
        DayAnnouncerText = new UIStyle { fontSize = 48, allCaps = true };
        NotificationStyle = new UIStyle { fontSize = 20, backgroundColor = panel };
        CurrentTaskText = new UIStyle { fontSize = 16, fontColor = textDim };
        PortraitBar = new UIStyle { backgroundColor = panelDark };
        Portrait = new UIStyle {
            backgroundColor = panelDark,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        BuildWindow = new UIStyle {
            fontSize = 16,
            backgroundColor = panel,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        GameBarButtons = new UIStyle {
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown),
            toggleOnColor = accent
        };
        ExitFromZoneTool = new UIStyle { fontSize = 20, buttonColorBlock = Block(bad, buttonHover, buttonDown) };
        ZoneButton = new UIStyle { fontSize = 16, toggleOnColor = accent };
        ObjectButton = new UIStyle { fontSize = 15, buttonColorBlock = Block(panelDark, buttonHover, buttonDown) };
        ItemCountButton = new UIStyle { fontSize = 15, buttonColorBlock = Block(panelDark, buttonHover, buttonDown) };
        ContentsGridButtons = new UIStyle {
            fontSize = 14,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        ObjectGridBackground = new UIStyle { backgroundColor = panelDark };
        ObjectWindowName = new UIStyle { fontSize = 22 };
        ObjectWindowType = new UIStyle { fontSize = 15, fontColor = textDim };
        ResearchObjectButton = new UIStyle {
            fontSize = 16,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        ResearchNextButton = new UIStyle {
            fontSize = 20,
            allCaps = true,
            buttonColorBlock = Block(accent, buttonHover, buttonDown)
        };
        ResearchRankTab = new UIStyle { fontSize = 16, toggleOnColor = accent };
        ResearchWindowBackground = new UIStyle { backgroundColor = panelDark };
        AlreadyUnlockedSpacer = new UIStyle { fontSize = 16, fontColor = textDim, backgroundColor = panelDark };
        NewlyAvailableItems = new UIStyle { fontSize = 18, fontColor = good };
        AvailableAtNextRank = new UIStyle { fontSize = 18, fontColor = textDim };
        RankText = new UIStyle { fontSize = 40, fontColor = gold };
        RankTextRankUp = new UIStyle { fontSize = 60, fontColor = gold };
        RatingText = new UIStyle { fontSize = 24 };
        RatingTextRankUp = new UIStyle { fontSize = 32 };
        RankUpButton = new UIStyle {
            fontSize = 24,
            allCaps = true,
            buttonColorBlock = Block(gold, buttonHover, buttonDown)
        };
        RankUpScrollBar = new UIStyle {
            buttonColorBlock = Block(textDim, text, buttonDown),
            backgroundColor = panelDark
        };
        // StaffTooltip opens StaffTitle around its title line and StaffDesc around its details
        // text. The two differ only in font size, 22 and 15.
        StaffTitle = new UIStyle { fontSize = 22 };
        StaffSubTitle = new UIStyle { fontSize = 16, fontColor = textDim };
        StaffDesc = new UIStyle { fontSize = 15 };
        StaffSalary = new UIStyle { fontSize = 16, fontColor = gold };
        StaffSalaryInWindow = new UIStyle { fontSize = 15, fontColor = gold };
        StaffContentBackground = new UIStyle { backgroundColor = panelDark };
        StaffRowBackground = new UIStyle {
            backgroundColor = panelDark,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        HireButton = new UIStyle {
            fontSize = 18,
            allCaps = true,
            buttonColorBlock = Block(goodDark, buttonHover, buttonDown)
        };
        FireButton = new UIStyle {
            fontSize = 16,
            allCaps = true,
            buttonColorBlock = Block(badDark, buttonHover, buttonDown)
        };
        HireTabBottomBar = new UIStyle { backgroundColor = panelDark };
        LevelUpText = new UIStyle { fontSize = 20, fontColor = gold };
        AnimalRow = new UIStyle { fontSize = 16 };
        AnimalRowBackground = new UIStyle { backgroundColor = panelDark };
        AnimalCount = new UIStyle { fontSize = 16, fontColor = textDim };
        FoodChart = new UIStyle { fontSize = 14, toggleOnColor = good };
        ChangeHoverStatColumns = new UIStyle { fontSize = 16 };
        LikesDislikes = new UIStyle { fontSize = 15 };
        Likes = new UIStyle { fontColor = good };
        Dislikes = new UIStyle { fontColor = bad };
        StickerItem = new UIStyle { fontSize = 14, backgroundColor = panelDark };
        VendingMachinePriceText = new UIStyle { fontSize = 16 };
        VendingMachinePriceToggle = new UIStyle { fontSize = 16, iconColorBlock = Block(text, accent, buttonDown) };
        NextTalk = new UIStyle { fontSize = 15, fontColor = textDim };
        ItemOrder = new UIStyle { fontSize = 15 };
        ObjectiveRow = new UIStyle { fontSize = 16, backgroundColor = panelDark, toggleOnColor = good };
        ObjectiveToggle = new UIStyle {
            toggleOnColor = accent,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        LedgerWindowStyle = new UIStyle { fontSize = 16, backgroundColor = panel };
        LedgerTable = new UIStyle { fontSize = 15, backgroundColor = panelDark };
        LedgerRow = new UIStyle { fontSize = 15, buttonColorBlock = Block(clear, buttonHover, buttonDown) };
        LedgerDivider = new UIStyle { backgroundColor = textDim };
        LedgerToggles = new UIStyle { fontSize = 15, toggleOnColor = accent };
        CashflowText = new UIStyle { fontSize = 16 };
        DaySummaryTableBackground = new UIStyle { backgroundColor = panelDark };
        DaySummaryTableHighlight = new UIStyle { backgroundColor = buttonHover };
        MessageAreaBackground = new UIStyle { backgroundColor = panelDark };
        MessageListBackground = new UIStyle { backgroundColor = panelDark };
        MessageListRow = new UIStyle { fontSize = 15, buttonColorBlock = Block(panelDark, buttonHover, buttonDown) };
        MessageListToggleButtons = new UIStyle { toggleOnColor = accent };
        MessageText = new UIStyle { fontSize = 17 };
        MessageReply = new UIStyle { fontSize = 16, buttonColorBlock = Block(button, buttonHover, buttonDown) };
        // All three states are panelDark, so a reply already chosen shows no hover or press
        // change. Its disabled colour is panelDark at alpha 0.95 × 0.5 = 0.475.
        MessageChosenReply = new UIStyle {
            fontSize = 16,
            fontColor = textDim,
            buttonColorBlock = Block(panelDark, panelDark, panelDark)
        };
        MessageCloseButton = new UIStyle { iconColorBlock = Block(text, accent, buttonDown) };
        MessageDeleteButton = new UIStyle { iconColorBlock = Block(text, bad, buttonDown) };
        OptionsMenuLabels = new UIStyle { fontSize = 20 };
        OptionsDropdown = new UIStyle { fontSize = 18, buttonColorBlock = Block(panelDark, buttonHover, buttonDown) };
        // The Slider widget reads exactly these two values in its Style method: backgroundColor
        // for the bar and toggleOnColor for the fill up to the value.
        OptionsSlider = new UIStyle { toggleOnColor = accent, backgroundColor = panelDark };
        KeyAssignmentEscapeTooltip = new UIStyle { fontSize = 18, backgroundColor = panelDark };
        WindowDropdown = new UIStyle { fontSize = 15, buttonColorBlock = Block(panelDark, buttonHover, buttonDown) };
        WindowDropdownButtonBackground = new UIStyle { buttonColorBlock = Block(button, buttonHover, buttonDown) };
        WindowDropdownScrollbar = new UIStyle {
            buttonColorBlock = Block(textDim, text, buttonDown),
            backgroundColor = panelDark
        };
        SaveLoadTitle = new UIStyle { fontSize = 32, allCaps = true };
        // This is the only style here that sets both fontColor and a fontColorBlock for the same
        // text. The block switches the text to gold while the item is pressed.
        SaveItem = new UIStyle {
            fontSize = 18,
            fontColor = text,
            fontColorBlock = Block(text, text, gold),
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
        SaveTitleText = new UIStyle { fontSize = 20 };
        SaveDetailsText = new UIStyle { fontSize = 15, fontColor = textDim };
        DeleteSaveButton = new UIStyle { iconColorBlock = Block(textDim, bad, buttonDown) };
        DifficultyTitle = new UIStyle { fontSize = 22, allCaps = true };
        DifficultyButtons = new UIStyle { fontSize = 18, toggleOnColor = accent };
        SandboxButton = new UIStyle { fontSize = 18, buttonColorBlock = Block(button, buttonHover, buttonDown) };
        ModItem = new UIStyle {
            fontSize = 18,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown),
            backgroundColor = panelDark
        };
        ModTitleText = new UIStyle { fontSize = 26 };
        ModInfoMainText = new UIStyle { fontSize = 16 };
        ModUnoptimisedIcon = new UIStyle { iconColorBlock = TextBlock(bad) };
        ToggleAllModsButton = new UIStyle { fontSize = 18, backgroundColor = panelDark };
        UploadToWorkshop = new UIStyle { fontSize = 18, buttonColorBlock = Block(accent, buttonHover, buttonDown) };
        AddFieldButton = new UIStyle { fontSize = 16, buttonColorBlock = Block(button, buttonHover, buttonDown) };
        JsonBox = new UIStyle { fontSize = 15, backgroundColor = panelDark };
        DragLine = new UIStyle { backgroundColor = accent };
        AccessoryToggle = new UIStyle {
            toggleOnColor = accent,
            buttonColorBlock = Block(panelDark, buttonHover, buttonDown)
        };
    }

    /// <summary>
    /// The block starts from ColorBlock.defaultColorBlock, so colorMultiplier and fadeDuration keep
    /// the engine's defaults. Only the five state colours are overwritten.
    /// </summary>
    static ColorBlock Block(Color normal, Color highlighted, Color pressed) {
        var block = ColorBlock.defaultColorBlock;
        block.normalColor = normal;
        block.highlightedColor = highlighted;
        block.pressedColor = pressed;
        // Setting the selected state to the hover colour makes a button that keeps keyboard or
        // click focus look the same as one under the mouse.
        block.selectedColor = highlighted;
        // The disabled colour is the normal colour at half its alpha. For example, button (0.16,
        // 0.24, 0.32, 1) gives (0.16, 0.24, 0.32, 0.5), and panelDark at alpha 0.95 gives alpha
        // 0.475.
        block.disabledColor = new Color(normal.r, normal.g, normal.b, normal.a * 0.5f);
        return block;
    }

    // Text colours: the colour itself, a lighter one on hover, a dimmer one when pressed.
    static ColorBlock TextBlock(Color c) {
        // The hover colour moves 30% of the way to white and the pressed colour 25% of the way to
        // black. For text (0.94, 0.96, 0.98), hover is (0.958, 0.972, 0.986) and pressed is
        // (0.705, 0.72, 0.735). Alpha stays 1 in both, since white and black both have alpha 1.
        // The pressed colour is also what Block halves for the disabled state only in alpha terms,
        // because disabled is built from the normal colour c.
        return Block(c, Color.LerpUnclamped(c, Color.white, 0.3f), Color.LerpUnclamped(c, Color.black, 0.25f));
    }
}
