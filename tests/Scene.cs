using TMPro;
using UnityEngine;
using Xunit;

// The engine stand-in holds one scene at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Scene
{
    public static string Text(string name) => GameObject.Find(name).GetComponent<TMP_Text>().text;
}
