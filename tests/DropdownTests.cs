/*
 * Checks that the dropdown scene's button shows an error until the placeholder dropdown has a
 * choice, and after that shows both chosen values.
 */
using UnityEngine;
using Xunit;

public class DropdownTests
{
    [Fact]
    public void ShowsBothValuesOnceThePlaceholderDropdownHasAChoice()
    {
        Scenes.Build("dropdown");
        EngineLoop.Frame(0.1f);
        EngineLoop.Act("click Dropdown.Button");
        Assert.Equal("Error: Please make a selection", Scene.Text("Dropdown.Text"));

        EngineLoop.Act("set Dropdown.Plain 2");
        EngineLoop.Act("set Dropdown.Placeholder 0");
        EngineLoop.Act("click Dropdown.Button");
        Assert.Equal("Selected values:\n2 - 0", Scene.Text("Dropdown.Text"));
    }
}
