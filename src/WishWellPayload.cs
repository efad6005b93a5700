/*
 * Holds the latest wish well state from the server as one process-wide instance. Decode copies
 * counters from a Hashtable reply into the fields, resets and rereads the per-wish gains, derives
 * freeWishes and raises onWishWellDataUpdated. The getters then expose per-type counts and the
 * gain of the last wish. Dispose drops the instance, so the next access starts from zeroed fields.
 */
using System;
using System.Collections;
using DB;
using UnityEngine;

public class WishWellPayload
{
    private static WishWellPayload m_Instance;

    /// <summary>
    /// Free wish gems left, read from the gem key; WishWellItemRenderer treats any positive value
    /// as a free wish.
    /// </summary>
    public long gems;
    /// <summary>
    /// The g_ fields count gold-paid wishes per type, and the t_ fields count all wishes per type.
    /// </summary>
    public long g_food;
    public long g_wood;
    public long g_ore;
    public long g_silver;
    public long g_steel;
    public long t_food;
    public long t_wood;
    public long t_ore;
    public long t_silver;
    public long t_steel;
    public long freeWishes;
    public long resetTime;
    /// <summary>
    /// Multiplier of the last wish, shown by WishWellAnimController.
    /// </summary>
    public long critical;
    /// <summary>
    /// Gains of the last wish per type; Decode zeroes them before each read.
    /// </summary>
    public long food;
    public long wood;
    public long ore;
    public long silver;
    public long steel;

    public event Action onWishWellDataUpdated;

    public static WishWellPayload Instance
    {
        get
        {
            if (m_Instance == null)
                m_Instance = new WishWellPayload();

            return m_Instance;
        }
    }

    private WishWellPayload()
    {
    }

    public static void Dispose()
    {
        m_Instance = null;
    }

    private long goldWishes
    {
        get
        {
            return g_food + g_wood + g_ore + g_silver + g_steel;
        }
    }

    private long totalWishes
    {
        get
        {
            return t_food + t_wood + t_ore + t_silver + t_steel;
        }
    }

    public void Decode(object data)
    {
        Hashtable newInfo = data as Hashtable;
        DatabaseTools.UpdateData(newInfo, "gem", ref gems);
        DatabaseTools.UpdateData(newInfo, "g_food", ref g_food);
        DatabaseTools.UpdateData(newInfo, "g_wood", ref g_wood);
        DatabaseTools.UpdateData(newInfo, "g_ore", ref g_ore);
        DatabaseTools.UpdateData(newInfo, "g_silver", ref g_silver);
        DatabaseTools.UpdateData(newInfo, "g_steel", ref g_steel);
        DatabaseTools.UpdateData(newInfo, "t_food", ref t_food);
        DatabaseTools.UpdateData(newInfo, "t_wood", ref t_wood);
        DatabaseTools.UpdateData(newInfo, "t_ore", ref t_ore);
        DatabaseTools.UpdateData(newInfo, "t_silver", ref t_silver);
        DatabaseTools.UpdateData(newInfo, "t_steel", ref t_steel);
        DatabaseTools.UpdateData(newInfo, "reset", ref resetTime);
        DatabaseTools.UpdateData(newInfo, "critical", ref critical);

        // Zeroed first, so a gain from an earlier wish cannot carry over into a category this
        // reply does not set.
        food = 0;
        wood = 0;
        ore = 0;
        silver = 0;
        steel = 0;

        DatabaseTools.UpdateData(newInfo, "food", ref food);
        DatabaseTools.UpdateData(newInfo, "wood", ref wood);
        DatabaseTools.UpdateData(newInfo, "ore", ref ore);
        DatabaseTools.UpdateData(newInfo, "silver", ref silver);
        DatabaseTools.UpdateData(newInfo, "steel", ref steel);

        // The totals over all five types are subtracted: all wishes 7 and gold wishes 4 give 3
        // free wishes.
        freeWishes = totalWishes - goldWishes;

        // Raised at the end of each Decode, after every field including freeWishes has been
        // updated.
        if (onWishWellDataUpdated != null)
            onWishWellDataUpdated();
    }

    /// <summary>
    /// Returns the first type with a positive gain, in the order food, wood, ore, silver, steel, so
    /// if a reply set two types only the first is reported. With no gain it returns an empty string
    /// and quantity 0.
    /// </summary>
    public string GetCategoryAndQuantity(out long quantity)
    {
        if (food > 0)
        {
            quantity = food;
            return "food";
        }

        if (wood > 0)
        {
            quantity = wood;
            return "wood";
        }

        if (ore > 0)
        {
            quantity = ore;
            return "ore";
        }

        if (silver > 0)
        {
            quantity = silver;
            return "silver";
        }

        if (steel > 0)
        {
            quantity = steel;
            return "steel";
        }

        quantity = 0;
        return string.Empty;
    }

    /// <summary>
    /// Unknown type names return 0, and GetTotalWishes does the same.
    /// </summary>
    public long GetGoldWishes(string type)
    {
        switch(type)
        {
            case "food":
                return g_food;
            case "wood":
                return g_wood;
            case "ore":
                return g_ore;
            case "silver":
                return g_silver;
            case "steel":
                return g_steel;
        }
        return 0;
    }

    public long GetTotalWishes(string type)
    {
        switch (type)
        {
            case "food":
                return t_food;
            case "wood":
                return t_wood;
            case "ore":
                return t_ore;
            case "silver":
                return t_silver;
            case "steel":
                return t_steel;
        }
        return 0;
    }
}
