/*
 * Checks that a template set parsed from an XML string builds a game object with the display name,
 * encyclopedia id and the special power, item and script components the XML describes, and that an
 * unknown id gives null. The test installs its own set as AppData.Templates while objects are
 * created, and a finally block puts the game's set back so other tests keep it.
 */
using System.IO;
using System.Text;
using DarkQuestSilverlight;
using Xunit;

public class TemplateTests
{
    static TemplateMonster Load(string xml)
    {
        var templates = new TemplateMonster();
        // The XML is encoded to UTF-8 bytes and read from a memory stream, so the test needs no
        // file on disk.
        templates.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        return templates;
    }

    [Fact]
    public void CreateGameObjectBuildsItsComponentsFromTheTemplate()
    {
        var templates = Load(@"<Templates>
  <GameObject Id=""spellElixirLife"" DisplayName=""Elixir of Life"" EncyclopediaId=""PowersElixirLife"">
    <SpecialPowerComponent Cast=""OnSelf"" Charges=""2"" Gold=""60"" Targets=""Hero, Monster""/>
    <ItemComponent Slot=""Belt"" Life=""3"" Attack=""1""/>
    <ScriptComponent><Event Id=""OnCast""/></ScriptComponent>
  </GameObject>
</Templates>");
        TemplateMonster gameTemplates = AppData.Templates;
        AppData.Templates = templates;
        GameObject power;
        try
        {
            power = templates.CreateGameObject("spellElixirLife");
            Assert.Null(templates.CreateGameObject("missing"));
        }
        finally
        {
            AppData.Templates = gameTemplates;
        }

        Assert.Equal("Elixir of Life", power.DisplayName);
        Assert.Equal(TutorialEncyclopediaId.PowersElixirLife, power.EncyclopediaId);
        var special = power.GetComponent<SpecialPowerComponent>();
        Assert.Equal(SpellCastMethod.OnSelf, special.Cast);
        Assert.Equal(2, special.Charges);
        Assert.Equal(60, special.Gold);
        // The comma-separated Targets attribute "Hero, Monster" is expected as an array in that
        // same order.
        Assert.Equal(new[] { TargetGroupId.Hero, TargetGroupId.Monster }, special.Targets);
        var item = power.GetComponent<ItemComponent>();
        Assert.Equal(ItemSlot.Belt, item.Slot);
        // Item attributes are indexed by the numeric value of AttributeId, so Life=3 and Attack=1
        // from the XML land in those two slots.
        Assert.Equal(3, item.Attributes[(int)AttributeId.Life].Value);
        Assert.Equal(1, item.Attributes[(int)AttributeId.Attack].Value);
        // The script component keeps the nested XML as a tree, and its first child is the Event
        // element.
        Assert.Equal("Event", power.GetComponent<ScriptComponent>().Scripts.Children[0].Type);
    }
}
