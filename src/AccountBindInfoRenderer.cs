/*
 * Writes an account's type and id into two labels that must be assigned in the inspector.
 */
using UnityEngine;

public class AccountBindInfoRenderer : UnityEngine.MonoBehaviour 
{
	public UILabel m_AccountType;
    public UILabel m_AccountId;

    public void SetAccount(string type,string id)
    {
        m_AccountType.text = type;
        m_AccountId.text = id;
    }
}
