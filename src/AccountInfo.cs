/*
 * Holds fields describing one account: its Funplus account type, ID, name, email and a Type
 * string, plus CTime and IsSyn values kept in private backing fields.
 */
using System;
using UnityEngine;
using I2.Loc;
using Funplus;

public class AccountInfo
{
    public Funplus.FunplusAccountType AccountType { get; set; }
    public string AccountID { get; set; }
    public string AccountName { get; set; }
    public string AccountEmail { get; set; }
    public string Type { get; set; }
    private int _cTime;
    public int CTime
    {
        get { return _cTime; }
        set { _cTime = value; }
    }

    private bool _isSyn;
    public bool IsSyn
    {
        get { return _isSyn; }
        set { _isSyn = value; }
    }
}
