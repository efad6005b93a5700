/*
 * Holds the requirement rows for a RequireComponent. Each RequireElement gives a requirement type,
 * the amount needed, the id of the item or scroll involved, and whether the owned amount is shown.
 * The bag type selects which scroll config and forge queue count the rows are checked against.
 */
using System.Collections.Generic;
using UnityEngine;

public class RequireComponentData : IComponentData
{
	# region Requirement Enum

	public enum Requirement
	{
		 NONE
		,FOOD
		,WOOD
		,SILVER
		,ORE
		,BUILDING
		,ITEM
		,QUEUE
		,LIMIT
		,STEEL
		,SCROLL
		,ESSENCE
	}

	public class RequireElement
	{
		public Requirement type;
		public long need;
		public long internalID;
		public bool showOwnMessage;

		public RequireElement(Requirement type, long need, long internalID, bool showOwnMessage = true)
		{
			this.type = type;
			this.need = need;
			this.internalID = internalID;
			this.showOwnMessage = showOwnMessage;
		}
	}

	#endregion

	#region Private Members

	private List<RequireElement> requires;
	private BagType bagType;

	#endregion

	#region Public Methods

	public RequireComponentData(BagType bagType, List<RequireElement> requires)
	{
		this.requires = requires;
		this.bagType = bagType;
	}

	public List<RequireElement> GetRequires ()
	{
		return requires;
	}

	public BagType GetBagType()
	{
		return this.bagType;
	}
	#endregion
}
