using System;
using System.Collections.Generic;
using UnityEngine;


//由于社区自带的UITable仅将Sort方法设置为虚方法,而Comparison方法又为私有类的静态方法,所以无法继承,
//想用如果ListView的排序功能的话不太方便
public class UISortableTable : UITable 
{
    //altnertive to inherit this class
    public Comparison<Transform> customSort;

    /// <summary>
    /// customSort must be set before repositioning; UITable's own order is replaced entirely.
    /// </summary>
    protected override void Sort(List<Transform> list)
    {
        list.Sort(customSort);
    }
}
