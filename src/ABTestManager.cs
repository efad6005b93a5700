using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lazy singleton. After Dispose, Instance builds a fresh manager, while references held elsewhere
/// still point at the cleared one.
/// </summary>
public class ABTestManager
{
	private static ABTestManager instance;

	private Dictionary<string,IABCondition> conditions = new Dictionary<string, IABCondition>();

	/// <summary>
	/// Each type needs a constructor taking one object, because the raw server value is passed to
	/// it through Activator.
	/// </summary>
	private Dictionary<string,Type> conditionMap = new Dictionary<string, Type>()
	{
		{ABTestCase.IOS_GATEWAY,typeof(StringABCondtion)},
		{ABTestCase.CONFIG_SERVER,typeof(StringABCondtion)},
		{ABTestCase.PAYMENT_SERVER,typeof(StringABCondtion)},
		{ABTestCase.PASSPORT_SERVER,typeof(StringABCondtion)},
		{ABTestCase.NLP_SERVER,typeof(StringABCondtion)},
		{ABTestCase.NLP_HOST,typeof(StringABCondtion)},
	};

	public static ABTestManager Instance
	{
		get 
		{
			if (instance == null)
			{
				instance = new ABTestManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Every key must be a string or the loop throws InvalidCastException. Keys missing from the
	/// map are stored with a null condition, so IsTestRunning reports false for them.
	/// </summary>
	public void Init(Hashtable data)
	{
        if (data != null) {
            foreach (string key in data.Keys) {
                AddCondition (key,ParseCondition(key, data [key]));
            }
        }
	}
	
	/// <summary>
	/// dispose this instance
	/// </summary>
	public void Dispose()
	{
		conditions.Clear();
		instance = null;
	}

	/// <summary>
	/// add a ab test case
	/// </summary>
	/// <param name="aCase"></param>
	/// <returns></returns>
	public void AddCondition(string aCase,IABCondition condition)
	{
		// The first value for a case wins. Later adds for the same case are ignored, including a
		// null one.
		if (! conditions.ContainsKey(aCase))
		{
			conditions.Add(aCase,condition);
		}
	}

	/// <summary>
	/// get the condition of specificied test case
	/// </summary>
	/// <param name="aCase"></param>
	/// <returns></returns>
	public T GetCondition<T>(string aCase) where T:IABCondition
	{
		IABCondition condition;
		conditions.TryGetValue(aCase,out condition);
		// Returns null when the case is absent. Throws InvalidCastException when the stored
		// condition is not a T.
		return (T)condition;
	}

	/// <summary>
	/// check whether a test case is running
	/// </summary>
	/// <param name="aCase"></param>
	/// <returns></returns>
	public bool IsTestRunning(string aCase)
	{
		return GetCondition<IABCondition>(aCase) != null;
	}

	/// <summary>
	/// parse the condition
	/// </summary>
	/// <param name="aCase"></param>
	/// <param name="source"></param>
	/// <returns></returns>
	private IABCondition ParseCondition(string aCase, object source)
	{
		IABCondition condition = null;
		if(conditionMap.ContainsKey(aCase))
		{
			var type = conditionMap[aCase];
			if(type != null)
			{		
				condition = Activator.CreateInstance(type,source) as IABCondition;
			}
		}
		return condition;
	}
}
