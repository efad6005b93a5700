using System;

/// <summary>
/// Maps a field to a column of a config table; the flags steer how its cell is read.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConfigAttribute : Attribute
{
	public ConfigAttribute()
	{
	}

	/// <summary>
	/// Name表示字段名
	/// </summary>
	/// <value>The name.</value>
	public string Name
	{
		get;
		set;
	}

	public bool IsArray
	{
		get;
		set;
	}

	public int ArraySize
	{
		get;
		set;
	}

	public bool IsTimeSpan
	{
		get;
		set;
	}

	public bool CustomParse
	{
		get;
		set;
	}

	/// <summary>
	/// 表示重写该类的反序列化方法、使用dll文件中的反序列化方法，该方法需要实现 'public bool 类名 Parse(ArrayList data)'
	/// This type need a function name by dll compile 'public bool ClassName Parse(ArrayList data)'
	/// </summary>
	/// <value>The type of the custom.</value>
	public Type CustomType
	{
		get;
		set;
	}

	public bool IsArrayList
	{
		get;
		set;
	}

	public bool NeedValueSort
	{
		get;
		set;
	}

	//表示解析使用特定的自定义方法解析使用, 和CustomParse冲突, 此方法需要实现 "public object XXXClassName.XXXMethodName(ArrayList)"方法
	public string ParseFuncKey
	{
		get;
		set;
	}
}
