/*
 * Looks up map positions and place types from a CSV sheet. On first use the sheet is loaded
 * synchronously through Addressables into a static dictionary keyed by place ID, which every
 * instance shares.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapTable : SingletonBehaviour<WorldMapTable>
{
    public Vector2 GetPos(PlaceID placeId, float scale = 1f)
    {
        if (Data.placeSheet == null)
        {
            Setup();
        }
        // Looking up an ID that is not in the sheet throws KeyNotFoundException. scale multiplies
        // the sheet's integer coordinates.
        return Data.placeSheet[placeId].Pos * scale;
    }

    public PlaceType GetType(PlaceID placeId)
    {
        if (Data.placeSheet == null)
        {
            Setup();
        }
        return Data.placeSheet[placeId].type;
    }

    void Setup()
    {
        Data.placeSheet = new Dictionary<PlaceID, Data>();
        var handle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<TextAsset>("placesheet");
        // WaitForCompletion blocks until the text asset is loaded. A duplicate ID in the CSV makes
        // Add throw.
        foreach (var data in CsvSerializer.Deserialize<Data>(handle.WaitForCompletion().text))
        {
            Data.placeSheet.Add(data.id, data);
        }
    }

    struct Data
    {
        public static Dictionary<PlaceID, Data> placeSheet;
        public PlaceID id;
        public PlaceType type;
        public int x;
        public int y;
        public readonly Vector2 Pos => new Vector2(x, y);
    }

}
