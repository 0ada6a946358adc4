using System.Reflection;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelvoTor.Tests
{
    /// <summary>
    /// Program's private static members, reached by reflection so that its signatures stay as written.
    /// </summary>
    public static class Reach
    {
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static;

        public static object Call(string name, params object[] args)
        {
            return typeof(Program).GetMethod(name, Flags).Invoke(null, args);
        }

        public static async Task<T> CallAsync<T>(string name, params object[] args)
        {
            return await (Task<T>)Call(name, args);
        }

        public static void Set(string name, object value)
        {
            typeof(Program).GetField(name, Flags).SetValue(null, value);
        }

        public static T Get<T>(string name)
        {
            return (T)typeof(Program).GetField(name, Flags).GetValue(null);
        }

        /// <summary>
        /// A row [5, "name", arg0, arg1, ...] of count arguments; those not given are undefined ([9]).
        /// </summary>
        public static JArray Row(string name, int count, params (int At, object Value)[] args)
        {
            var row = new JArray(5, name);
            for (var i = 0; i < count; i++)
            {
                row.Add(new JArray(9));
            }
            foreach (var (at, value) in args)
            {
                row[at + 2] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            return row;
        }

        /// <summary>
        /// A 64-bit number as the rows carry it.
        /// </summary>
        public static JArray Long(string value)
        {
            return new JArray(19, value);
        }
    }
}
