/*
 * Describes one wonder title: its parsed config (type, sort, cooldown, name, icon and benefits)
 * plus runtime nomination state that callers set through IsNominated and NominatedUser.
 * TitleCoolDownLeftTime combines the nominated user's cooldown end with the current server time.
 * NominatedUserInfo is a plain holder that callers fill field by field.
 */
using UnityEngine;
using System.Collections.Generic;


public class WonderTitleInfo 
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	
	[Config(Name = "type")]
	public int titleType;
	
	[Config(Name = "sort")]
	public int sort;
	
	[Config(Name = "cd")]
	public int cdTime;
	
	[Config(Name = "name")]
	public string name;
	
	[Config(Name = "icon")]
	public string icon;

	[Config(Name = "Benefits", CustomParse = true, CustomType=typeof(Benefits))]
	public Benefits benefits;

	private bool isNominated = false;
	private NominatedUserInfo nominatedUser = null;

	public const int KING_ID = 1;

	
	/// <summary>
	/// Returns null, not an empty list, when the Benefits column was not parsed. The false argument
	/// is passed through to GetBenefitsPairs unchanged.
	/// </summary>
	public List<Benefits.BenefitValuePair> GetTitleBenefits()
	{
		if (benefits != null) 
		{
			List<Benefits.BenefitValuePair> datas = benefits.GetBenefitsPairs (false);
			return datas;
		}

		return null;
	}

	public string Name
	{
		get
		{
			return Utils.XLAT(name);
		}
	}

	
	public bool IsNominated 
	{
		get 
		{
			return this.isNominated;
		}
		set 
		{
			this.isNominated = value;
		}
	}

	public NominatedUserInfo NominatedUser 
	{
		get 
		{
			return this.nominatedUser;
		}
		set 
		{
			this.nominatedUser = value;
		}
	}

	/// <summary>
	/// Subtracts the server timestamp from the nominee's cooldown end: an end of 1000 at a current
	/// time of 940 gives 60. It returns -1 when no one is nominated. An expired cooldown also gives
	/// a negative result, so callers cannot tell the two cases apart from the sign alone.
	/// </summary>
	public long TitleCoolDownLeftTime
	{
		get
		{
			if (NominatedUser != null)
			{
				return NominatedUser.TitleCdTime - NetServerTime.inst.ServerTimestamp;
			}
			return -1;
		}
	}

	/// <summary>
	/// Every member is a plain get/set pair. Numbers default to 0 and strings to null until a
	/// caller sets them.
	/// </summary>
	public class NominatedUserInfo
	{
		private long titleCdTime = 0;
		private long userId = 0;
		private string userName;
		private string portrait;
		private string userImage;
		private long lordTitleId = 0;
		private string allianceName;
		public NominatedUserInfo()
		{

		}
		public long TitleCdTime
		{
			get
			{
				return this.titleCdTime;
			}
			set
			{
				this.titleCdTime = value;
			}
		}

		public long UserId
		{
			get
			{
				return this.userId;
			}
			set
			{
				this.userId = value;
			}
		}

		public string UserName
		{
				get
				{
						return this.userName;
				}
				set
				{
						this.userName = value;
				}
		}

		public string Portrait
		{
				get
				{
						return this.portrait;
				}
				set
				{
						this.portrait = value;
				}
		}

		public string UserImage
		{
				get
				{
						return this.userImage;
				}
				set
				{
						this.userImage = value;
				}
		}

		public long LordTitleId
		{
			get
			{
				return this.lordTitleId;
			}
			set
			{
				this.lordTitleId = value;
			}
		}

		public string AllianceName
		{
			get
			{
				return this.allianceName;
			}
			set
			{
				this.allianceName = value;
			}
		}
	}
}
