using System.Collections.Generic;
using System.Text;

namespace VellaTra.Helpers
{
    /// <summary>
    /// Appending an existing key replaces its value. Each pair is written as -key "value" followed
    /// by a space, including after the last pair.
    /// </summary>
    sealed class LaunchArguments
    {
        private readonly Dictionary<string, string> _args = new Dictionary<string, string>();

        public void Append(string key, string value)
        {
            _args[key] = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> a in _args)
            {
                sb.AppendFormat("-{0} \"{1}\"", a.Key, a.Value);
                sb.Append(' ');
            }

            return sb.ToString();
        }

        public void Clear()
        {
            _args.Clear();
        }
    }
}
