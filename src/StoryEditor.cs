/*
 * Reloads the inspector story from JSON at directory plus its name, replacing it only when
 * deserialization returns a value, and logs the outcome.
 */
using Newtonsoft.Json;
using UnityEngine;

public class StoryEditor : MonoBehaviour
{
    [SerializeField] [Disabled] private string directory = "events/";
    [SerializeField] private StoryData story;

    public void LoadData()
    {
        var data = JsonConvert.DeserializeObject<StoryData>(Util.LoadText(directory + story.name));
        if (data == null)
        {
            Debug.Log("TryLoad Story Failed: " + story.name);
        }
        else
        {
            story = data;
            Debug.Log("TryLoad Story Succeeded: " + story.name);
        }
    }
}
