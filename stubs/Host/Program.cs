// Stand-in for the game program: loads the module that SubModule.xml names and plays its menus in a
// console.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

// Only the first SubModule entry is loaded here, whereas the game loads every SubModule that
// SubModule.xml lists.
XElement entry = XDocument.Load("SubModule.xml").Descendants("SubModule").First();
Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, entry.Element("DLLName").Attribute("value").Value));
MBSubModuleBase module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(entry.Element("SubModuleClassType").Attribute("value").Value));
// Strings from every XML under ModuleData/Languages go into one table, and a later file overwrites
// an earlier one with the same id, whereas the game takes the strings of the chosen language.
foreach (string file in Directory.GetFiles("ModuleData/Languages", "*.xml", SearchOption.AllDirectories))
{
    foreach (XElement text in XDocument.Load(file).Descendants("string"))
    {
        TextObject.Strings[text.Attribute("id").Value] = text.Attribute("text").Value;
    }
}
World.Build(Arg("gold", 20000), Arg("leadership", 130), Arg("charm", 60));
Campaign campaign = Campaign.Current;
campaign.Start(module, args.Contains("load"));
int printed = 0;
string line;
Show();
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var shown = campaign.ShownOptions();
    // Time passes only when wait N is typed on a wait menu, one hour per step, whereas the game
    // moves time along by itself while a wait menu is open.
    if (line.StartsWith("wait ") && campaign.CurrentMenu.Tick != null && int.TryParse(line.Substring(5), out int hours))
    {
        for (int hour = 0; hour < hours; hour++)
        {
            campaign.PassHour();
            PrintMessages();
        }
    }
    else if (int.TryParse(line, out int pick) && pick > 0 && pick <= shown.Count)
    {
        campaign.Choose(shown[pick - 1].Option.StringId);
        Answer();
    }
    else
    {
        Console.WriteLine("Type a number, wait N or quit.");
    }
    Show();
}

int Arg(string name, int fallback)
{
    string given = args.FirstOrDefault(arg => arg.StartsWith(name + "="));
    return given == null ? fallback : int.Parse(given.Substring(name.Length + 1));
}
void PrintMessages()
{
    for (; printed < InformationManager.Messages.Count; printed++)
    {
        Console.WriteLine("> " + InformationManager.Messages[printed]);
    }
}
void Show()
{
    PrintMessages();
    string progress = campaign.CurrentMenu.Tick != null ? $" ({campaign.CurrentMenu.Progress * 100:0}%)" : "";
    Console.WriteLine(campaign.MenuText() + progress);
    var shown = campaign.ShownOptions();
    for (int i = 0; i < shown.Count; i++)
    {
        Console.WriteLine($"{i + 1}. {new TextObject(shown[i].Option.Text)}");
    }
    Console.WriteLine($"Gold: {Hero.MainHero.Gold}  Party: {PartyBase.MainParty.NumberOfAllMembers}/{PartyBase.MainParty.PartySizeLimit}");
}
// Answers the open inquiries and loot screen, one line each, until none is open.
void Answer()
{
    while (true)
    {
        PrintMessages();
        if (InformationManager.TextInquiry != null)
        {
            Console.WriteLine($"{InformationManager.TextInquiry.TitleText}: {InformationManager.TextInquiry.Text} (empty line cancels)");
            string input = Console.ReadLine();
            if (string.IsNullOrEmpty(input))
            {
                InformationManager.TextInquiry = null;
            }
            else if (!InformationManager.AnswerText(input))
            {
                Console.WriteLine("Not accepted.");
            }
        }
        else if (InformationManager.SelectionInquiry != null)
        {
            MultiSelectionInquiryData data = InformationManager.SelectionInquiry;
            Console.WriteLine($"{data.TitleText}: {data.DescriptionText} (empty line leaves)");
            for (int i = 0; i < data.InquiryElements.Count; i++)
            {
                Console.WriteLine($"{i + 1}. {data.InquiryElements[i].Title}");
            }
            if (int.TryParse(Console.ReadLine(), out int pick) && pick > 0 && pick <= data.InquiryElements.Count)
            {
                InformationManager.AnswerSelection(pick - 1);
            }
            InformationManager.SelectionInquiry = null;
        }
        else if (PartyScreenManager.Loot != null)
        {
            var offered = PartyScreenManager.Loot.MemberRoster.Counts.ToList();
            Console.WriteLine("Loot: the numbers to take, or all (empty line takes none)");
            for (int i = 0; i < offered.Count; i++)
            {
                Console.WriteLine($"{i + 1}. {offered[i].Key.Name} x{offered[i].Value}");
            }
            string input = Console.ReadLine() ?? "";
            PartyScreenManager.TakeLoot(offered.Where((troop, i) => input.Trim() == "all" || input.Split(' ').Contains((i + 1).ToString())).Select(troop => troop.Key));
        }
        else
        {
            return;
        }
    }
}
