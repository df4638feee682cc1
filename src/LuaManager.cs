/*
 * Exposes three C# methods to Dialogue System Lua so dialogue can charge, reward and test
 * variables. PaidOptions spends diamonds through ModelManager and mirrors the balance into Lua, or
 * subtracts from other variables. RewardedOptions adds, and Condition records the requirement on
 * FlowManager, then compares.
 */
using System;
using System.Collections;
using UnityEngine;

public class LuaManager : ManagerBase
{
    #region Init

  public LuaManager() { }
    
  public override IEnumerator Init()
  {
    // Lookup uses the method name, and GetMethod(string) finds only public methods, so these must
    // stay public and keep their names.
    PixelCrushers.DialogueSystem.Lua.RegisterFunction(
      "PaidOptions", this, typeof(LuaManager).GetMethod("PaidOptions"));
    PixelCrushers.DialogueSystem.Lua.RegisterFunction(
      "RewardedOptions", this, typeof(LuaManager).GetMethod("RewardedOptions"));
    PixelCrushers.DialogueSystem.Lua.RegisterFunction(
      "Condition", this, typeof(LuaManager).GetMethod("Condition"));
    
    InitializationState.Value = EManagerInitState.Initialized;
    
    yield return null;
  }
  
  protected override void Awake()
  {
    Instance = this;
    
    base.Awake();
  }
  
  public static LuaManager Instance { get; private set; }
  
  #endregion

  public void PaidOptions(string var, double value)
  {
    Debug.Log("PaidOptions");
    if (var.Contains("Diamonds"))
    {
        ModelManager.Instance.SpendDiamond((int)value);
        PixelCrushers.DialogueSystem.DialogueLua.SetVariable(var, ModelManager.Instance.Model.Diamonds);
    }
    else
    {
        // Negated value: for a variable at 10 and value 3, UpdateVariable stores 7.
        UpdateVariable(var, -value);
    }
  }

  public void RewardedOptions(string var, double value)
  {
    Debug.Log("RewardedOptions");
    UpdateVariable(var, value);
  }

  public bool Condition(string var, double value)
  {
    Debug.Log("Condition");
    // Recorded on FlowManager before comparing, whatever the result.
    FlowManager.Instance.neededCurrency = var;
    FlowManager.Instance.neededAmount = (int)value;

    var currentValue = PixelCrushers.DialogueSystem.DialogueLua.GetVariable(var).asInt;

    return currentValue >= value;
  }

  private void UpdateVariable(string var, double value)
  {
    // asInt reads the current value as an integer; its sum with the double value is stored and
    // logged.
    var currentValue = PixelCrushers.DialogueSystem.DialogueLua.GetVariable(var).asInt;
    PixelCrushers.DialogueSystem.DialogueLua.SetVariable(var, currentValue + value);
    Debug.Log(String.Format("Updated variable: {0}, old value: {1}, new value: {2}", var, currentValue, currentValue + value));
  }

  void EndChapter(string nextStepName)
  {
  }
}
