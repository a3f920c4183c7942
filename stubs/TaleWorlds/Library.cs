// Stand-in for the game's API: the core, library, text and module types that the module calls.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.Core
{
    public interface IGameStarter { }
    public class GameType { }
    public class Game
    {
        public GameType GameType;
    }
    public enum Occupation { Soldier, Townsfolk }
    public class SkillObject { }
    public static class DefaultSkills
    {
        public static readonly SkillObject Leadership = new SkillObject(), Charm = new SkillObject();
    }
    public class CharacterCode
    {
        /// <summary>
        /// This gives an empty code that ignores the character, unlike the game, which encodes the
        /// character's appearance.
        /// </summary>
        public static CharacterCode CreateFrom(CharacterObject character) { return new CharacterCode(); }
    }
    public class ImageIdentifier
    {
        public ImageIdentifier(CharacterCode characterCode) { }
    }
}

namespace TaleWorlds.Library
{
    public struct Color { }
    public static class Colors
    {
        public static readonly Color Red;
    }
    public class InformationMessage
    {
        public readonly string Information;

        public InformationMessage(string information, Color color = default(Color)) { this.Information = information; }
    }
    public class TextInquiryData
    {
        public readonly string TitleText, Text;
        public readonly Action<string> AffirmativeAction;
        public readonly Func<string, bool> TextCondition;

        public TextInquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action<string> affirmativeAction, Action negativeAction, bool shouldInputBeObfuscated, Func<string, bool> textCondition)
        {
            this.TitleText = titleText;
            this.Text = text;
            this.AffirmativeAction = affirmativeAction;
            this.TextCondition = textCondition;
        }
    }
    public class InquiryElement
    {
        public readonly object Identifier;
        public readonly string Title;

        public InquiryElement(object identifier, string title, ImageIdentifier imageIdentifier)
        {
            this.Identifier = identifier;
            this.Title = title;
        }
    }
    public class MultiSelectionInquiryData
    {
        public readonly string TitleText, DescriptionText;
        public readonly List<InquiryElement> InquiryElements;
        public readonly Action<List<InquiryElement>> AffirmativeAction;

        /// <summary>
        /// isExitShown, maxSelectableOptionCount and the negative action are dropped, so no pick
        /// limit is kept and leaving calls nothing, whereas the game enforces the limit and calls
        /// the negative action on cancel.
        /// </summary>
        public MultiSelectionInquiryData(string titleText, string descriptionText, List<InquiryElement> inquiryElements, bool isExitShown, int maxSelectableOptionCount, string affirmativeText, string negativeText, Action<List<InquiryElement>> affirmativeAction, Action<List<InquiryElement>> negativeAction)
        {
            this.TitleText = titleText;
            this.DescriptionText = descriptionText;
            this.InquiryElements = inquiryElements;
            this.AffirmativeAction = affirmativeAction;
        }
    }
    // Keeps the messages and the open inquiry for a console or a test.
    public static class InformationManager
    {
        public static readonly List<string> Messages = new List<string>();
        public static TextInquiryData TextInquiry;
        public static MultiSelectionInquiryData SelectionInquiry;

        /// <summary>
        /// Only the text is kept and the color is dropped, whereas the game shows the message on
        /// screen in its color.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) { Messages.Add(message.Information); }
        public static void ShowTextInquiry(TextInquiryData data) { TextInquiry = data; }
        public static void ShowMultiSelectionInquiry(MultiSelectionInquiryData data) { SelectionInquiry = data; }

        // Answers the open text inquiry; false when its condition refuses the text.
        public static bool AnswerText(string text)
        {
            if (!TextInquiry.TextCondition(text))
            {
                return false;
            }
            TextInquiryData data = TextInquiry;
            TextInquiry = null;
            data.AffirmativeAction(text);
            return true;
        }
        public static void AnswerSelection(int index)
        {
            MultiSelectionInquiryData data = SelectionInquiry;
            SelectionInquiry = null;
            data.AffirmativeAction(new List<InquiryElement> { data.InquiryElements[index] });
        }
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        // The module's strings by id, which the start program loads.
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        private readonly string _value;

        public TextObject(string value) { this._value = value; }

        // Drops the {=id} prefix, or takes the module's string for that id, then fills {NAME}.
        public override string ToString()
        {
            string text = this._value;
            if (text.StartsWith("{="))
            {
                int end = text.IndexOf('}');
                if (!Strings.TryGetValue(text.Substring(2, end - 2), out text))
                {
                    text = this._value.Substring(end + 1);
                }
            }
            return Regex.Replace(text, @"\{([A-Z0-9_]+)\}", m => MBTextManager.Variables.TryGetValue(m.Groups[1].Value, out string value) ? value : m.Value);
        }
    }
    public static class MBTextManager
    {
        /// <summary>
        /// GOLD_ICON is preset to the word gold here, whereas the game fills it with a coin icon.
        /// </summary>
        public static readonly Dictionary<string, string> Variables = new Dictionary<string, string> { ["GOLD_ICON"] = " gold" };

        public static void SetTextVariable(string name, TextObject value, bool sendClients = false) { Variables[name] = value.ToString(); }
        public static void SetTextVariable(string name, int value) { Variables[name] = value.ToString(); }
    }
}

namespace TaleWorlds.MountAndBlade
{
    // A module's entry; the stand-in campaign calls its lifecycle.
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
        public virtual void OnCampaignStart(Game game, object starterObject) { }
        public virtual void OnGameInitializationFinished(Game game) { }
        public virtual void OnGameLoaded(Game game, object initializerObject) { }
        public virtual void OnNewGameCreated(Game game, object initializerObject) { }
    }
}
