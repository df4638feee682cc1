using PixelCrushers.DialogueSystem;

/// <summary>
/// Writes the current Lua variables as Lua code that Lua.Run restores.
/// </summary>
public static class SaveManager
{
    public static string ReturnVariableData()
    {
        return Lua.Run("local s = '' for k, v in pairs(Variable) do s = s .. 'Variable[' .. string.format('%q', k) .. '] = ' .. (type(v) == 'string' and string.format('%q', v) or tostring(v)) .. '; ' end return s").asString;
    }
}
