/*
 * Declares CCLog, a native function bound through DllImport to "__Internal", so it resolves
 * against code statically linked into the player.
 */
#region Using Clauses
using System.Runtime.InteropServices;

using UnityEngine;
using TinyZipLib = ICSharpCode.SharpZipLib.Zip;

using I2.Loc;
using Client;
using JetBrains.Annotations;
using System.Collections.Concurrent;

#endregion

public partial class GameEngine : MonoBehaviour
{
    #region CCLog
    [DllImport("__Internal", EntryPoint = "CCLog")]
    private static extern void CCLog(string msg);
    #endregion
}
