/*
 * Holds one special-sale offer read from a hashtable and exposes its values through read-only
 * properties.
 */
using System.Collections;
using DB;

public class ArtifactSpecialSaleData
{
    /// <summary>
    /// These are the hashtable keys for each field; the remaining amount is read from the key
    /// "amount".
    /// </summary>
    public struct Params
    {
        public const string WORLD_ID = "world_id";
        public const string CONFIG_ID = "config_id";
        public const string ARTIFACT_ID = "artifact_id";
        public const string SLOT = "slot";
        public const string END_TIME = "end_time";
        public const string LEFT_AMOUNT = "amount";
        public const string PRICE = "price";
    }

    private long _worldId;
    private long _configId;
    private long _artifactId;
    private long _slot;
    private long _endTime;
    private long _leftAmount;
    private long _price;

    public long WorldId { get { return _worldId; } }
    public long ConfigId { get { return _configId; } }
    public long ArtifactId { get { return _artifactId; } }
    public long Slot { get { return _slot; } }
    public long EndTime { get { return _endTime; } }
    public long LeftAmount { get { return _leftAmount; } }
    public long Price { get { return _price; } }

    /// <summary>
    /// Each field is passed by reference to DatabaseTools.UpdateData under its Params key. A null
    /// table returns at once and leaves every field as it was. Slot is the value that
    /// ArtifactSpecialSaleView and its item renderer match against slot numbers 1 to 3.
    /// </summary>
    public void Decode(Hashtable data)
    {
        if (data == null)
            return;

        DatabaseTools.UpdateData(data, Params.WORLD_ID, ref _worldId);
        DatabaseTools.UpdateData(data, Params.CONFIG_ID, ref _configId);
        DatabaseTools.UpdateData(data, Params.ARTIFACT_ID, ref _artifactId);
        DatabaseTools.UpdateData(data, Params.SLOT, ref _slot);
        DatabaseTools.UpdateData(data, Params.END_TIME, ref _endTime);
        DatabaseTools.UpdateData(data, Params.LEFT_AMOUNT, ref _leftAmount);
        DatabaseTools.UpdateData(data, Params.PRICE, ref _price);
    }
}
