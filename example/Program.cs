// The start: it does the engine's part of loading each scene. It builds the scene's objects and
// components, names them so that an action can reach them, sets the references and inspector values
// that the scene would hold, binds the UI events to the handlers, loads the scene and runs the player
// loop on standard input until it ends.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        try
        {
            Scenes.Build(args);
        }
        catch (ArgumentException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        EngineLoop.Run(Console.In);
        return 0;
    }
}

public static class Scenes
{
    public static void Build(params string[] args)
    {
        EngineLoop.Clear();
        switch (args.FirstOrDefault())
        {
            case "dropdown": Dropdown(); break;
            default: throw new ArgumentException("usage: Example.exe dropdown");
        }
        EngineLoop.Load();
    }

    static void Dropdown()
    {
        DropdownSample sample = Add<DropdownSample>("DropdownSample");
        TMP_Dropdown placeholder = Options(Add<TMP_Dropdown>("Dropdown.Placeholder"), "Option A", "Option B", "Option C");
        placeholder.value = -1;
        Inspect(sample, "text", Add<TextMeshProUGUI>("Dropdown.Text"));
        Inspect(sample, "dropdownWithoutPlaceholder", Options(Add<TMP_Dropdown>("Dropdown.Plain"), "Option A", "Option B", "Option C"));
        Inspect(sample, "dropdownWithPlaceholder", placeholder);
        Add<Button>("Dropdown.Button").onClick.AddListener(sample.OnButtonClick);
    }

    static T Add<T>(string name) where T : Component, new() => new GameObject(name).AddComponent<T>();

    static TMP_Dropdown Options(TMP_Dropdown dropdown, params string[] options)
    {
        dropdown.options = options.Select(option => new TMP_Dropdown.OptionData(option)).ToList();
        return dropdown;
    }

    /// <summary>Sets a private [SerializeField] field, as the scene's inspector values do.</summary>
    static void Inspect(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
