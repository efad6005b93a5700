/*
 * Draws an experience bar that may show a level-up, using up to four stacked sliders. Two
 * fractions are computed and clamped to 0..1: old experience over the old level's maximum, and new
 * experience over the new level's maximum. The label shows new experience over the new maximum.
 * Which sliders are active depends on three cases: the level stayed the same; it rose by one and
 * the new fraction is below the old; or anything else.
 */
using UnityEngine;

public class LevelUpSliderComponent : ComponentRenderBase {

    [SerializeField]
    private UISlider _Forground1;
    [SerializeField]
    private UISlider _Forground2;
    [SerializeField]
    private UISlider _Forground3;
    [SerializeField]
    private UISlider _Forground4;
    [SerializeField]
    private UILabel _ExpLabel;

    public override void Init()
    {
        base.Init();
        LevelUpSliderComponentData _data = (data as LevelUpSliderComponentData);
        if(_data == null)
        {
            // Note: TEST demo 会找不到data, 所以目前还是return ..
            return;
        }
        // At max level only slider 1 shows, set full, and the fraction logic is skipped.
        if( _data.IsMaxLevel)
        {
            _ExpLabel.text = Utils.XLAT("id_uppercase_maxed");
            NGUITools.SetActive(_Forground1.gameObject, true);
            NGUITools.SetActive(_Forground2.gameObject, false);
            NGUITools.SetActive(_Forground3.gameObject, false);
            NGUITools.SetActive(_Forground4.gameObject, false);
            _Forground1.value = 1f;
            return;
            

        }
        // Guards both divisions below; a zero or negative maximum logs an error and leaves the
        // sliders as they were.
        if (_data.CurLevelExpMax <= 0 || _data.NewLevelExpMax <=0)
        {
            D.error("the exp denominator is equal or little than 0");
            return;
        }
        _ExpLabel.text = string.Format("{0}/{1}", _data.NewExp, _data.NewLevelExpMax);

        
        long _curLevel = _data.CurLevel;
        long _newLevel = _data.NewLevel;
        // For example, 800 of 1000 gives 0.8; experience above the maximum clamps to 1.
        float _curExpValue = ((float)_data.CurExp) / _data.CurLevelExpMax;
        _curExpValue = Mathf.Clamp01(_curExpValue);
        float _newExpValue = ((float)_data.NewExp) / _data.NewLevelExpMax;
        _newExpValue = Mathf.Clamp01(_newExpValue);

        if(_curLevel == _newLevel)
        {
            // Note: 增加经验, 未升级
            // Case: old(1, 800) + 400 = new(1, 1200) => new(1, 1200) + (old)1200
            // Case: old(1, 800) + 500 = new(1, 1400) => new(1, 1400) + (old)1200
            // Case: old(1, 800) + 50 = new(1, 850) => new(1, 850) + (old)00
            NGUITools.SetActive(_Forground1.gameObject, true);
            NGUITools.SetActive(_Forground2.gameObject, true);
            NGUITools.SetActive(_Forground3.gameObject, false);
            NGUITools.SetActive(_Forground4.gameObject, false);
            // Same level: slider 1 holds the old fraction and slider 2 the new one.
            _Forground1.value = _curExpValue;
            _Forground2.value = _newExpValue;

        }
        else if(_curLevel + 1 == _newLevel && _newExpValue < _curExpValue)
        {
            // Note: 增加足够经验升级
            // Case: old(1, 900) + 300 = new(2, 200) => new(2, 200) + (old)900 + (new)00
            NGUITools.SetActive(_Forground1.gameObject, false);
            // One level up with the bar wrapped: old 0.9 and new 0.2 give slider 2 at 0.2, slider
            // 3 at 0.9 and slider 4 full.
            NGUITools.SetActive(_Forground2.gameObject, true);
            NGUITools.SetActive(_Forground3.gameObject, true);
            NGUITools.SetActive(_Forground4.gameObject, true);
            _Forground2.value = _newExpValue;
            _Forground3.value = _curExpValue;
            _Forground4.value = 1.0f;
        }
        else
        {
            // Note: 增加过多经验升级
            // Case: old(1, 900) + 500 = new(2, 500) = new(2, 500) + (old)900 + (new)500
            NGUITools.SetActive(_Forground1.gameObject, false);
            // Any other pairing, such as a jump of several levels or one level where the new
            // fraction is not below the old, drops slider 3 and the old fraction: slider 4 is full
            // and slider 2 shows the new fraction.
            NGUITools.SetActive(_Forground2.gameObject, true);
            NGUITools.SetActive(_Forground3.gameObject, false);
            NGUITools.SetActive(_Forground4.gameObject, true);
            _Forground2.value = _newExpValue;
            _Forground4.value = 1.0f;
        }
        
    }
    public override void Dispose()
    {
        base.Dispose();
    }
}
