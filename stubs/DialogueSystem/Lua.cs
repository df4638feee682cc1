// Stand-in for the Dialogue System's Lua and DialogueLua (PixelCrushers), written for this project on MoonSharp; not the vendor's code.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using MoonSharp.Interpreter;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        internal static readonly Script Environment = new Script();

        static Lua()
        {
            Run("Variable = {}");
        }

        /// <summary>
        /// MoonSharp errors propagate to the caller here, unlike the Dialogue System's Lua.Run,
        /// which by default catches and logs them and returns Lua.NoResult.
        /// </summary>
        public static Result Run(string luaCode)
        {
            return new Result(Environment.DoString(luaCode));
        }

        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            Environment.Globals[functionName] = CallbackFunction.FromMethodInfo(Environment, method, target);
        }

        public struct Result
        {
            private readonly DynValue value;

            public Result(DynValue value)
            {
                this.value = value;
            }

            public bool isBool { get { return value.Type == DataType.Boolean; } }
            public bool isString { get { return value.Type == DataType.String; } }
            public bool asBool { get { return value.CastToBool(); } }
            public int asInt { get { return (int)(value.CastToNumber() ?? 0); } }
            public float AsFloat { get { return (float)(value.CastToNumber() ?? 0); } }
            public string asString { get { return value.IsNil() ? string.Empty : value.ToPrintString(); } }
            public string AsString { get { return asString; } }
        }
    }

    public static class DialogueLua
    {
        private static Table Variables { get { return Lua.Environment.Globals.Get("Variable").Table; } }

        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(Variables.Get(variable));
        }

        public static void SetVariable(string variable, object value)
        {
            Variables[variable] = value;
        }

        public static void InitializeChatMapperVariables()
        {
            Lua.Run("Variable = {}");
        }

        public static void AddChatMapperVariables(DialogueDatabase database, List<DialogueDatabase> loadedDatabases)
        {
            loadedDatabases.Add(database);
            database.variables.ForEach(x => SetVariable(x.Name, x.Type == FieldType.Number ? double.Parse(x.InitialValue, CultureInfo.InvariantCulture)
                : x.Type == FieldType.Boolean ? bool.Parse(x.InitialValue) : (object)x.InitialValue));
        }

        public static void RemoveChatMapperVariables(DialogueDatabase database, List<DialogueDatabase> loadedDatabases)
        {
            loadedDatabases.Remove(database);
            database.variables.ForEach(x =>
            {
                if (!loadedDatabases.Exists(d => d.variables.Exists(v => v.Name == x.Name)))
                {
                    SetVariable(x.Name, null);
                }
            });
        }
    }
}
