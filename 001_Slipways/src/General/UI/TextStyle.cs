/*
 * Defines a fixed, named set of text styles that turn plain strings into rich-text markup, plus
 * the palette of colors those styles draw on. Each TextStyle holds optional formatting values.
 * Apply checks them in a set order and passes the string through the matching extension call for
 * each value that is set, leaving the rest alone. A style can be applied directly, looked up by
 * name through Styled, or referenced inline with Wrap, which emits a tag carrying the style's
 * name. UIColors is a static holder of shared Color values with no behavior of its own.
 */
using Meve.Enums;
using Meve.Utilities;
using UnityEngine;

namespace Slipways.General.UI
{
    /// <summary>
    /// Each static readonly instance below is one member of this RichEnum. Wrap reads back the name
    /// passed to the constructor as EnumName.
    /// </summary>
    public class TextStyle : RichEnum
    {        
        /// <summary>
        /// Font asset names handed as-is to WithFont in Apply. A style either picks one of these
        /// three or leaves Font null, and then no font step runs for it.
        /// </summary>
        public const string FontExo = "Exo2-Regular SDF";
        public const string FontExoLight = "Exo2-ExtraLight SDF";
        public const string FontTitillium = "TitilliumWeb-Regular SDF";

        /// <summary>
        /// Each nullable property stays null unless a style's initializer sets it, and null means
        /// Apply skips that step entirely.
        /// </summary>
        public string Font { get; private set; }
        public Color? Color { get; private set; }
        /// <summary>
        /// Size is passed to WithSize as given, for example 0.85f for TooltipAside. Its units are
        /// up to that extension.
        /// </summary>
        public float? Size { get; private set; }
        public Color? SpriteTint { get; private set; }
        /// <summary>
        /// Align is a plain string handed to Aligned. The styles here use "center", "left" and
        /// "right".
        /// </summary>
        public string Align { get; private set; }
        public float? Indent { get; private set; }
        /// <summary>
        /// VOffset is in em units, because Apply writes it into a voffset tag with an em suffix.
        /// </summary>
        public float? VOffset { get; private set; }
        public float? Alpha { get; private set; }
        /// <summary>
        /// The three flags default to false, so a style changes case, slant or underline only when
        /// its initializer sets the flag to true.
        /// </summary>
        public bool Italics { get; private set; }
        public bool Uppercase { get; private set; }
        public bool Underline { get; private set; }


        /// <summary>
        /// The private constructor and private setters keep outside code from creating or altering
        /// styles. The static fields below are the only instances other code can reach.
        /// </summary>
        private TextStyle(string enumName) : base(enumName)
        {
        }

        /// <summary>
        /// Builds the styled string step by step. Each set property replaces text with the result
        /// of one extension call, so every later step works on the string already produced by the
        /// earlier ones.
        /// </summary>
        public string Apply(string text)
        {
            // Null input returns null before any property is read, so callers can pass missing
            // text straight through.
            if (text == null) return null;

            // The order of these checks fixes how the output nests. Moving a line changes which
            // call receives which intermediate string. For example, Font comes after Color and
            // Size and so receives their output.
            if (Color != null) text = text.WithColor(Color.Value);
            if (Size != null) text = text.WithSize(Size.Value);
            if (SpriteTint != null) text = text.TintSprites(SpriteTint.Value);
            if (Align != null) text = text.Aligned(Align);
            if (Indent != null) text = text.Indent(Indent.Value);
            // Built inline rather than through an extension. InvariantCulture keeps the decimal
            // point, so ResourceCount's 0.08f gives <voffset=0.08em>...</voffset> even under a
            // locale whose default format would write 0,08.
            if (VOffset != null) text = $"<voffset={VOffset.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}em>{text}</voffset>";
            if (Alpha != null) text = text.WithAlpha(Alpha.Value);
            if (Font != null) text = text.WithFont(Font);
            // Case and emphasis come last, after every color, size, offset, alpha and font step.
            if (Uppercase) text = text.Uppercase();
            if (Italics) text = text.Italics();
            if (Underline) text = text.Underline();

            return text;
        }
        
        /// <summary>
        /// Returns the text inside an [s:Name]...[/s] marker instead of applying markup now, for
        /// example [s:Good]ok[/s]. The name is the string given to the constructor, which need not
        /// match the field's own name.
        /// </summary>
        public string Wrap(string text) => $"[s:{EnumName}]{text}[/s]";

        /// <summary>
        /// Resolves a style from its name string through ValueByName and runs Apply on the text,
        /// for callers that hold a name rather than an instance.
        /// </summary>
        public static string Styled(string text, string styleName) => ValueByName<TextStyle>(styleName).Apply(text);
        
        /// <summary>
        /// Each initializer sets only the properties that style needs. Anything left out stays null
        /// or false, so Apply leaves it alone. As static readonly fields, these are built once when
        /// the class initializes.
        /// </summary>
        public static readonly TextStyle TooltipHeader = new TextStyle("TooltipHeader") { Size = 1.1f };
        /// <summary>
        /// Sets four values. Through Apply the text still gets color, then size, then alignment,
        /// then uppercase, regardless of the order the initializer lists them.
        /// </summary>
        public static readonly TextStyle TooltipImportantHeader = new TextStyle("TooltipImportantHeader") { Size = 1.1f , Uppercase = true, Color = UnityEngine.Color.white, Align = "center"};
        public static readonly TextStyle TooltipAside = new TextStyle("TooltipAside") { Size = 0.85f, Color = UIColors.TextSubdued};
        public static readonly TextStyle TooltipColumns = new TextStyle("TooltipText") { Size = 0.9f, Color = UIColors.Text};
        public static readonly TextStyle TooltipWarning = new TextStyle("TooltipWarning") { Size = 0.8f, Color = UIColors.TextWarning };
        public static readonly TextStyle TooltipText = new TextStyle("TooltipText") { Size = 0.95f, Color = UIColors.Text };
        public static readonly TextStyle TooltipLight = new TextStyle("TooltipLight") { Size = 0.85f, Color = UIColors.Text, Font = FontExoLight};
        public static readonly TextStyle TooltipSmallCentered = new TextStyle("TooltipLight") { Size = 0.75f, Color = UIColors.Text, Font = FontExoLight, Align = "center", Uppercase = true};
        public static readonly TextStyle TooltipLightBolded = new TextStyle("TooltipLightBolded") { Size = 0.85f, Color = UIColors.TextHighlight, Font = FontExo};
        public static readonly TextStyle TooltipLightComment = new TextStyle("TooltipLightComment") { Size = 0.85f, Color = UIColors.TextSubdued, Font = FontExoLight};
        public static readonly TextStyle TooltipLightWarning = new TextStyle("TooltipLightWarning") { Size = 0.8f, Color = UIColors.TextWarning, Font = FontExoLight};
        public static readonly TextStyle MessageLight = new TextStyle("MessageLight") { Color = UIColors.MessageText, Font = FontExoLight };
        public static readonly TextStyle MessageHeavy = new TextStyle("MessageHeavy") { Color = UIColors.MessageImportant};
        public static readonly TextStyle ConversationLine = new TextStyle("ConversationLine") { Color = UIColors.Text, Size = 0.95f};
        /// <summary>
        /// Color.clear has alpha 0, so this style gives the text a fully transparent color while
        /// keeping a 1.1f size.
        /// </summary>
        public static readonly TextStyle HiddenConversation = new TextStyle("HiddenConversation") {Color = UnityEngine.Color.clear, Size = 1.1f};
        /// <summary>
        /// The only style here with VOffset, so it is the one path that reaches the inline voffset
        /// tag in Apply.
        /// </summary>
        public static readonly TextStyle ResourceCount = new TextStyle("ResourceCount") { VOffset = 0.08f, Size = 0.75f, Color = UIColors.Text};
        /// <summary>
        /// Sets no Color, so only the size, alpha and font steps run. WithAlpha gets 0.4f.
        /// </summary>
        public static readonly TextStyle Comment = new TextStyle("Comment") { Font = FontExoLight, Alpha = 0.4f, Size = 0.8f};
        public static readonly TextStyle Subdued = new TextStyle("Subdued") { Color = UIColors.TextSubdued};
        /// <summary>
        /// A Color built with three arguments has alpha 1, and its components lie in 0 to 1. So (1,
        /// 0.3f, 0.3f) is full red with some green and blue.
        /// </summary>
        public static readonly TextStyle ConsoleError = new TextStyle("ConsoleError") { Color = new Color(1,0.3f,0.3f)};
        public static readonly TextStyle ConsoleErrorHeader = new TextStyle("ConsoleErrorHeader") { Color = new Color(1, 0.6f, 0.6f) };
        public static readonly TextStyle IndustryLevelLabel = new TextStyle("IndustryLevelLabel") { Color = UIColors.TextSubdued };
        public static readonly TextStyle GenericBanner = new TextStyle("GenericBanner") { Color = new Color(0.85f, 0.85f, 0.95f)};
        /// <summary>
        /// The fourth argument, 0.5f, is the alpha of the color passed to WithColor.
        /// </summary>
        public static readonly TextStyle ButtonAnnotation = new TextStyle("ButtonAnnotation") { Color = new Color(0.8f, 0.75f, 0.7f, 0.5f), Size = 0.85f, Font = FontExoLight};
        public static readonly TextStyle NodeInfo = new TextStyle("NodeInfo") { Font = FontExoLight };
        public static readonly TextStyle Light = new TextStyle("Light"){ Font = FontExoLight};
        public static readonly TextStyle LightComment = new TextStyle("LightComment") { Font = FontExoLight, Color = UIColors.TextSubdued };
        public static readonly TextStyle EventComment = new TextStyle("EventComment") { Font = FontExoLight, Color = UIColors.TextSubdued, Italics = true };
        public static readonly TextStyle AchievementProgress = new TextStyle("AchievementProgress") { Font = FontExoLight, Color = UIColors.TextSubdued, Size = 0.8f };
        public static readonly TextStyle SecondaryNumber = new TextStyle("SecondaryNumber") { Font = FontExoLight, Color = UIColors.TextSubdued, Size = 0.8f};
        public static readonly TextStyle LightLeft = new TextStyle("LightLeft") { Font = FontExoLight, Align = "left"};
        public static readonly TextStyle UIExplanation = new TextStyle("UIExplanation") { Color = new Color(0.64f,0.64f,0.75f) };
        public static readonly TextStyle CostBenefit = new TextStyle("CostBenefit") { Color = new Color(0.66f, 1, 0.66f) };
        public static readonly TextStyle BigDialogHeader = new TextStyle("BigDialogHeader") { Size = 1.25f, Align = "center" };
        public static readonly TextStyle TechDetail = new TextStyle("TechDetail") { Font = FontExoLight, Size = 0.8f };
        public static readonly TextStyle TechProblems = new TextStyle("TechProblems") { Color = UIColors.TextWarning, Size = 0.85f };
        public static readonly TextStyle TechAvailabilityComments = new TextStyle("TechAvailabilityComments") { Color = UIColors.TextSubdued, Size = 0.85f};
        public static readonly TextStyle TechSubHeader = new TextStyle("TechSubHeader") { Color = UIColors.TextSubdued, Size = 0.5f};
        public static readonly TextStyle TechDescription = new TextStyle("Light"){ Font = FontExoLight, Size = 0.9f, Color = UIColors.TextSubdued };
        public static readonly TextStyle MissionCardText = new TextStyle("MissionCardText"){ Font = FontExoLight, Size = 0.8f };
        /// <summary>
        /// Sets both a subdued Color and Alpha 0.6f. Apply runs WithColor first and WithAlpha
        /// later, so the alpha step works on the already colored string.
        /// </summary>
        public static readonly TextStyle MissionCardComment = new TextStyle("MissionCardText"){ Font = FontExoLight, Size = 0.8f, Align = "center", Color = UIColors.TextSubdued, Alpha = 0.6f};
        public static readonly TextStyle EventEffect = new TextStyle("EventEffect") { Size = 0.85f, Font = FontExo };
        public static readonly TextStyle EventCosts = new TextStyle("EventCosts") { Color = UIColors.NegativeValue};
        public static readonly TextStyle EventGood = new TextStyle("EventGood") { Color = UIColors.Text};
        public static readonly TextStyle EventBad = new TextStyle("EventBad") { Color = UIColors.NegativeValue};
        public static readonly TextStyle EventWarning = new TextStyle("EventWarning") { Color = UIColors.NegativeValue};
        public static readonly TextStyle SelectScreenWarning = new TextStyle("SelectScreenWarning") { Color = UIColors.NegativeValue, Align = "center"};
        public static readonly TextStyle LogWarning = new TextStyle("LogWarning") {Color = UIColors.TextLogWarning};
        public static readonly TextStyle Bad = new TextStyle("Bad") { Color = UIColors.NegativeValue};
        public static readonly TextStyle Good = new TextStyle("Good") {Color = UIColors.PositiveValue};
        public static readonly TextStyle Warning = new TextStyle("Warning") {Color = UIColors.NegativeValue};
        public static readonly TextStyle BlueLink = new TextStyle("BlueLink") { Color = UIColors.TextLink };
        public static readonly TextStyle SettingLabel = new TextStyle("SettingLabel"){ Color = UIColors.TextSubdued};
        public static readonly TextStyle LevelEffects = new TextStyle("LevelEffects"){ Color = UIColors.Text};
        public static readonly TextStyle SaveFileDescription = new TextStyle("SaveFileDescription") {Size = 0.7f, Color = new Color(0.66f,0.66f,0.66f)};
        public static readonly TextStyle WindowSubheader = new TextStyle("WindowSubheader") {Size = 0.8f, Color = UIColors.TextSubdued};
        public static readonly TextStyle SmallCenteredHeading = new TextStyle("SmallCenteredHeading") {Size = 0.8f, Color = UIColors.TextSubdued, Align = "center", Uppercase = true};
        public static readonly TextStyle ChoiceButtonSubtext = new TextStyle("ChoiceButtonSubtext") {Align = "right", Size = 0.85f, Font = FontExo, Color = UIColors.TextSubdued};
        public static readonly TextStyle DialogText = new TextStyle("DialogText") {Font = FontExoLight, Align = "center", Color = UIColors.TextSubdued};
        public static readonly TextStyle RaceDescription = new TextStyle("RaceDescription") {Color = UIColors.Text};
        public static readonly TextStyle PrepSubheader = new TextStyle("PrepSubheader") {Color = UIColors.Text, Size = 0.4f};
        public static readonly TextStyle Highscore = new TextStyle("Highscore") { Uppercase = true, Color = UIColors.Text};
        public static readonly TextStyle TutorialHeader = new TextStyle("TutorialHeader") { Font = FontTitillium, Align = "center", Uppercase = true, Color = UnityEngine.Color.white, Size = 1.3f};
        public static readonly TextStyle TutorialText = new TextStyle("TutorialText") {Font = FontTitillium, Color = UIColors.Text};
        public static readonly TextStyle TutorialError = new TextStyle("TutorialError") {Font = FontTitillium, Color = UIColors.TextWarning};
        public static readonly TextStyle GameEndDefeat = new TextStyle("GameEndDefeat") { Color = UIColors.TextWarning};
        public static readonly TextStyle GameEndComment = new TextStyle("GameEndComment") { Size = 0.6f};
        public static readonly TextStyle VideoCaption = new TextStyle("VideoCaption") {Color = UIColors.Text, Font = FontTitillium, Size = 1.1f};
        public static readonly TextStyle CenteredMenuHeading = new TextStyle("CenteredMenuHeading"){ Color = UnityEngine.Color.white, Font = FontTitillium, Size = 1.1f, Align = "center", Uppercase = true};
        /// <summary>
        /// The integer 2 converts implicitly to the float? Size, giving 2.0.
        /// </summary>
        public static readonly TextStyle SplashScreenHeader = new TextStyle("SplashScreenHeader"){ Color = UnityEngine.Color.white, Align = "center", Size = 2};
        public static readonly TextStyle BriefingGoal = new TextStyle("BriefingGoal") { Font = FontExoLight, Size = 0.9f, Color = UIColors.MissionGoal };
        public static readonly TextStyle BriefingScoring = new TextStyle("BriefingScoring") { Font = FontExoLight, Size = 0.9f, Color = UIColors.MissionScoring };
        public static readonly TextStyle BriefingScreenText = new TextStyle("BriefingScreenText") { Font = FontTitillium, Size = 1.3f, Color = UIColors.Text };
        public static readonly TextStyle BriefingScreenTextSmall = new TextStyle("BriefingScreenTextSmall") { Font = FontTitillium, Size = 1.1f, Color = UIColors.Text };
        public static readonly TextStyle TableHeader = new TextStyle("TableHeader") { Size = 0.8f, Color = new Color(0.3f, 0.3f, 0.3f), Uppercase = true};
        public static readonly TextStyle FullscreenWindowHeader = new TextStyle("FullscreenWindowHeader") { Size = 2, Color = UnityEngine.Color.white, Align = "center", Uppercase = true, Font = FontTitillium};
        public static readonly TextStyle RunHeader = new TextStyle("RunHeader") { Uppercase = true, Font = FontTitillium, Color = UnityEngine.Color.white, Align = "center"};
        public static readonly TextStyle RunSecondaryInfo = new TextStyle("RunSecondaryInfo") { Font = FontTitillium, Color = UIColors.TextSubdued, Align = "center", Size = 0.9f };
        public static readonly TextStyle RunDetailHeader = new TextStyle("RunSecondaryInfo") { Font = FontTitillium, Color = UIColors.TextSubdued, Align = "center", Size = 0.9f, Uppercase = true };
        /// <summary>
        /// Sets only Uppercase, so Apply makes a single call, to the Uppercase extension.
        /// </summary>
        public static readonly TextStyle JustUppercase = new TextStyle("JustUppercase") { Uppercase = true };
        public static readonly TextStyle BadLight = new TextStyle("BadLight") { Color = UIColors.NegativeValue, Font = FontExoLight };
        public static readonly TextStyle GoodLight = new TextStyle("GoodLight") { Color = UIColors.PositiveValue, Font = FontExoLight };
    }

    /// <summary>
    /// Shared palette of static readonly Colors. It is public, so UI code outside TextStyle can use
    /// the same values.
    /// </summary>
    public static class UIColors
    {
        /// <summary>
        /// Three-argument colors here are fully opaque. The ones with a fourth argument set their
        /// transparency explicitly.
        /// </summary>
        public static readonly Color Text = new Color(0.7f, 0.7f, 0.85f);
        public static readonly Color TextHighlight = Color.white;
        public static readonly Color TextSubdued = new Color(0.55f,0.55f,0.6f);
        public static readonly Color TextDarkened = new Color(0.4f,0.4f,0.4f);
        public static readonly Color TextSubduedHighlight = new Color(0.8f, 0.8f, 1);
        public static readonly Color SpriteInactive = new Color(0.45f, 0.45f, 0.45f);
        public static readonly Color TextLogWarning = new Color(1, 0.6f, 0.3f);
        public static readonly Color TextWarning = new Color(1, 0.45f, 0.45f);
        public static readonly Color TextLink = new Color(0.5f, 0.45f, 0.9f);
        public static readonly Color NegativeValue = new Color(1, 0.4f, 0.4f);
        public static readonly Color PositiveValue = new Color(0.6f, 1, 0.66f);
        public static readonly Color NeutralValue = new Color(0.7f, 0.7f, 1);
        /// <summary>
        /// MessageText and MessageImportant are both white and differ only in alpha, 0.45f against
        /// 0.9f.
        /// </summary>
        public static readonly Color MessageText = new Color(1, 1, 1, 0.45f);
        public static readonly Color MessageImportant = new Color(1, 1, 1, 0.9f);
        public static readonly Color ActionHeaderBG = new Color(0.4f, 0.4f, 0.6f);
        public static readonly Color NegativeBlockBackground = new Color(1, 0, 0);
        public static readonly Color NeutralBlockBackground = new Color(0.5f, 0.5f, 0.5f);
        public static readonly Color PositiveBlockBackground = new Color(0, 1, 0);
        public static readonly Color UnaffordableCost = new Color(1, 0.4f, 0.4f);
        public static readonly Color DiscountedCost = new Color(0.6f, 1, 0.66f);
        public static readonly Color UnaffordableTint = new Color(1, 0.55f, 0.55f);
        public static readonly Color DiscountedTint = new Color(0.6f, 1, 0.6f);
        public static readonly Color MissionGoal = new Color(1, 0.55f, 0.55f);
        public static readonly Color MissionScoring = new Color(0.6f, 1, 0.6f);

        /// <summary>
        /// Both Chrome colors carry alpha 0.93f, so they are slightly see-through.
        /// </summary>
        public static readonly Color ChromeStandardBG = new Color(0.04f,0.07f,0.15f, 0.93f);
        public static readonly Color ChromeWarningBG = new Color(0.4f,0f,0f, 0.93f);
    }
    
    
    
    
}
