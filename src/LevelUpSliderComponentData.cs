/*
 * Holds the old and new level, the experience for each, the per-level maxima and a max-level flag
 * for LevelUpSliderComponent. Each property reads and writes its backing field with no checks; the
 * component rejects non-positive maxima itself.
 */
using UnityEngine;

public class LevelUpSliderComponentData : IComponentData
{
    private long _curLevel;
    private long _newLevel;
    private long _curExp;
    private long _curLevelExpMax;
    private long _newExp;
    private long _newLevelExpMax;
    private bool _isMaxLevel;


    public LevelUpSliderComponentData() { }
    /// <summary>
    /// Levels arrive as int and widen to long; both experience values come before both maxima in
    /// the argument order.
    /// </summary>
    public LevelUpSliderComponentData(int curLevel, int newLevel, long curExp, long newExp, long curLevelExpMax, long newLevelExpMax, bool isMaxLevel)
    {
        CurLevel = curLevel;
        NewLevel = newLevel;
        CurExp = curExp;
        NewExp = newExp;
        CurLevelExpMax = curLevelExpMax;
        NewLevelExpMax = newLevelExpMax;
        IsMaxLevel = isMaxLevel;
    }

    public long CurLevel { get { return _curLevel; } set { _curLevel = value; } }
    public long NewLevel { get { return _newLevel; } set { _newLevel = value; } }
    public long CurExp { get { return _curExp; } set { _curExp = value; } }
    public long CurLevelExpMax { get { return _curLevelExpMax; } set { _curLevelExpMax = value; } }
    public long NewExp { get { return _newExp; } set { _newExp = value; } }
    public long NewLevelExpMax { get { return _newLevelExpMax; } set { _newLevelExpMax = value; } }
    public bool IsMaxLevel { get { return _isMaxLevel; } set { _isMaxLevel = value; } }

}
