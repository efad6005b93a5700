/*
 * One daily activity row with score values, unlock level, icon, jump id and localization keys.
 * Name and Desc turn those keys into display text through I2 Localization, with Desc filling
 * numbered slots from the score fields.
 */
#pragma warning disable 1591
using System.Collections.Generic;

/// <summary>
/// Excel Class
/// </summary>
public class DailyActivyInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    // id
    [Config( Name = "id" )]
    public string ID;
    // 单次积分数
    [Config( Name = "score" )]
    public int Score;
    // 原图标为图片时无用
    [Config( Name = "value" )]
    public int Value;
    // 最大积分数
    [Config( Name = "max_score" )]
    public int MaxScore;
    // 主城等级, 从几级解锁
    [Config( Name = "unlock_level" )]
    public int UnlockLevel;
    // 名称
    [Config( Name = "title" )]
    public string LocalName;
    // 描述
    [Config( Name = "description" )]
    public string LocalDesc;
    // 图片名称
    [Config( Name = "image" )]
    public string Image;
    // 跳转id
    [Config( Name = "goto" )]
    public int GotoId;
    // 新增图片类型
    [Config( Name = "image_type" )]
    public string ImageType;
    /// <summary>
    /// Returns the stored image name unchanged, with no folder prefix.
    /// </summary>
    public string ImagePath { get { return Image; } }
    /// <summary>
    /// Looks up LocalName as a localization key on every read.
    /// </summary>
    public string Name { get { return I2.Loc.ScriptLocalization.Get( LocalName, true ); } }
    public string Desc {
        get {
            // A new parameter map is built on every read.
            Dictionary<string, string> paramter = new Dictionary<string, string>();
            // LocalDesc must be non-null, since Equals is called on it. The casino description
            // gets two slots, Score and MaxScore; every other key gets Value, Score and MaxScore
            // as 1, 2, 3, e.g. Value 5, Score 10, MaxScore 100 give {1:5, 2:10, 3:100}.
            if( LocalDesc.Equals( "daily_reward_casino_description" ) ) {
                paramter.Add( "1", Score.ToString() );
                paramter.Add( "2", MaxScore.ToString() );
            } else {
                paramter.Add( "1", Value.ToString() );
                paramter.Add( "2", Score.ToString() );
                paramter.Add( "3", MaxScore.ToString() );
            }

            return I2.Loc.ScriptLocalization.GetWithPara( LocalDesc, paramter, true );
        }
    }
}
