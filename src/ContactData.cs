/*
 * Keeps the local view of the player's contacts: a recent list persisted through PlayerPrefsEx,
 * plus the friends and inviteds maps and the two block maps, blockeds and blockedBy, all keyed by
 * uid. LoadData reads the recent list from preferences, then sorts the server's contact rows into
 * the four maps by contact_status. AddContact, AgreeInvited, BlockUser and RemoveUser change the
 * maps first and then queue a request through NetApi, and they do so only when a local change took
 * place. AddCurrents, SaveCurrents and LoadCurrents manage the recent list, keeping the most
 * recent first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public class ContactData {

	public List<PlayerInfo> currents;
	public Dictionary<long, PlayerInfo> friends;
	public Dictionary<long, PlayerInfo> inviteds;
	public Dictionary<long, PlayerInfo> blockeds;
	public Dictionary<long, PlayerInfo> blockedBy;

    public ContactData() 
	{
		currents = new List<PlayerInfo> ();
		friends = new Dictionary<long, PlayerInfo> ();
		inviteds = new Dictionary<long, PlayerInfo> ();
		blockeds = new Dictionary<long, PlayerInfo> ();
		blockedBy = new Dictionary<long, PlayerInfo> ();
	}

	/// <summary>
	/// This does a linear scan of friends comparing userName exactly, and uids are not consulted.
	/// </summary>
	public bool IsFriend(string userName)
	{
		foreach(var info in friends.Values)
		{
			if(info.userName == userName)
			{
				return true;
			}
		}
		return false;
	}

    public void LoadData(object data)
    {
		// The recent list is loaded before the null check, so it loads even when data is null.
		// LoadCurrents appends to whatever currents already holds.
		LoadCurrents ();

        if (data == null)
        {
            Debug.LogError("NULL Contact content");
            return;
        }
        
        ArrayList contactList = data as ArrayList;

        long contact_status = 0L;
        long uid = 0L;
        string name;

        for (int i = 0; i < contactList.Count; ++i)
        {
            // Entries that are not Hashtables are skipped.
            if (contactList[i] is Hashtable)
            {
                Hashtable hash = (Hashtable)contactList[i];
                DB.DatabaseTools.UpdateData(hash, "contacts_uid", ref uid);
                contact_status = Utils.TryParseLong(hash, "contact_status");
                name = hash["name"].ToString();

                PlayerInfo playerInfo = new PlayerInfo(uid);
                playerInfo.userName = name;
                // Rows whose status matches none of the four values are dropped. Dictionary.Add
                // throws if the uid is already in the chosen map.
                if (contact_status == (int)ContactStatus.ForbidStatus_Friend)
                {
                    friends.Add(playerInfo.uid, playerInfo);
                }
                else if (contact_status == (int)ContactStatus.ForbidStatus_SendToMe)
                {
                    inviteds.Add(playerInfo.uid, playerInfo);
                }
                else if (contact_status == (int)ContactStatus.ForbidStatus_Blocked)
                {
                    blockeds.Add(playerInfo.uid, playerInfo);
                }
                else if (contact_status == (int)ContactStatus.ForbidStatus_Blocker)
                {
                    blockedBy.Add(playerInfo.uid, playerInfo);
                }
            }
        }
    }

    public void AddContact(PlayerInfo player)
    {
		// A null player or an existing friend changes nothing and sends nothing.
		if (player != null) 
		{
			Debug.LogError("Adding playing: " + player.uid);
			if (!this.friends.ContainsKey (player.uid)) {
				this.friends.Add (player.uid, player);
				
				Hashtable data = new Hashtable ();
				data.Add ("uid", PlayerData.inst.hostPlayer.uid);
				data.Add ("contacts_uid", player.uid);
				NetApi.inst.Enqueue ("Player:addContacts", data);
			}
		}
    }

    /// <summary>
    /// Only a pending invite can be accepted: the player moves from inviteds to friends before the
    /// request is queued. friends.Add throws if the uid is already a friend.
    /// </summary>
    public void AgreeInvited(PlayerInfo player)
    {
		if (player != null) {
            if (!this.inviteds.ContainsKey(player.uid))
            {
                return;
            }
            this.inviteds.Remove(player.uid);
            this.friends.Add(player.uid, player);
			
            Hashtable data = new Hashtable();
            data.Add("uid", PlayerData.inst.hostPlayer.uid);
            data.Add("contacts_uid", player.uid);
            NetApi.inst.Enqueue("Player:acceptContacts", data);
		}
    }

	public void BlockUser(PlayerInfo player, bool block = true)
	{
		// A uid of -1, or a player already in the requested state, is skipped entirely, with no request sent.
		if (player != null && player.uid != -1L && this.blockeds.ContainsKey (player.uid) != block) {
            if (block)
            {
                this.blockeds.Add(player.uid, player);
            }
            else
            {
                this.blockeds.Remove(player.uid);
            }
			// Blocking also drops the player from friends and inviteds, and unblocking puts the
			// player back in neither.
			if(block && friends.ContainsKey(player.uid))
			{
				friends.Remove (player.uid);
			}
			if(block && inviteds.ContainsKey(player.uid))
			{
				inviteds.Remove (player.uid);
			}

            // The block flag picks the operate string; unblocking removes the player from
            // blockeds.
            string operation = block ? "block" : "unblock";
			Hashtable data = new Hashtable ();
			data.Add ("uid", PlayerData.inst.hostPlayer.uid);
            data.Add("operate", operation);
			data.Add ("contact_uid", player.uid);
            NetApi.inst.Enqueue("Player:blockOrUnblockContacts", data);
		}
	}

	public void RemoveUser(PlayerInfo player)
	{
		// This records whether any map changed, so the server is told only about real removals.
		bool rmFlag = false;
        
		// blockedBy is not touched here.
		if (player != null && player.uid != -1L ) {
			if(this.friends.ContainsKey(player.uid))
			{
				this.friends.Remove(player.uid);
				rmFlag = true;
			}
			if(this.inviteds.ContainsKey(player.uid))
			{
				this.inviteds.Remove(player.uid);
				rmFlag = true;
			}
			if(this.blockeds.ContainsKey(player.uid))
			{
				this.blockeds.Remove(player.uid);
				rmFlag = true;
			}
			
			if(rmFlag)
			{
				Hashtable data = new Hashtable ();
				data.Add ("uid", PlayerData.inst.hostPlayer.uid);
				data.Add ("contacts_uid", player.uid);
				NetApi.inst.Enqueue ("Player:removeContacts", data);
			}
		}
	}

	/// <summary>
	/// This moves player to the front and drops the first older entry with the same uid. For
	/// example, A, B, C plus B gives B, A, C. It returns true in every case.
	/// </summary>
	public bool AddCurrents(PlayerInfo player)
	{
        for (int i = 0, max = currents.Count; i < max; ++i)
        {
            if (currents[i].uid == player.uid)
            {
                currents.RemoveAt(i);
                break;
            }
        }

        currents.Insert(0, player);
        return true;
    }

    public void SaveCurrents()
    {
        // Each uid is written with a trailing comma, so uids 5 and 9 give 5,9, and each player's
        // encoded data is stored under the per-user prefix plus its uid.
        string result = string.Empty;
        for (int i = 0, max = currents.Count; i < max; ++i)
        {
			result += currents[i].uid + ",";
			PlayerPrefsEx.SetString(string.Format("{0}{1}",LocalPreferenceConst.contact_currents_user_pre,currents[i].uid), currents[i].encode());
        }
		PlayerPrefsEx.SetString (LocalPreferenceConst.contact_currents_uid_list, result);
		PlayerPrefsEx.Save ();
    }

    public void LoadCurrents()
    {
		string uid_list = PlayerPrefsEx.GetString (LocalPreferenceConst.contact_currents_uid_list);
		if (uid_list != null) {
			// RemoveEmptyEntries drops the empty piece left by SaveCurrents' trailing comma.
			string[] uidList = uid_list.Split(new char[] {','},StringSplitOptions.RemoveEmptyEntries);
			for(int i = 0,max = uidList.Length;i < max;++i)
			{
				string ret = PlayerPrefsEx.GetString(string.Format("{0}{1}",LocalPreferenceConst.contact_currents_user_pre,uidList[i]));
				// A uid with no stored entry is skipped.
				if(ret == null)
				{
					continue;
				}
				PlayerInfo info = new PlayerInfo();
				info.decodeFromString(ret);
				currents.Add(info);
			}
		}
    }
}
