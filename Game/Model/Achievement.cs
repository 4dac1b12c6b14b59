/*
 * Defines an achievement as content describes it, with display data, the condition key that
 * measures progress, a reward bundle, per-platform ids and an order. The debugger shows it as id
 * and name.
 */
using System.Collections.Generic;

namespace Model
{
    [System.Diagnostics.DebuggerDisplayAttribute("{id}({name})")]
    public class Achievement
    {
        public string id;
        public string name;
        public string image;
        public string condition;
        public ServiceMessages.Bundle reward;
        public string text;
        public List<string> textArgs;
        public string idIOSGameCenter;
        public string idGooglePlay;
        public int order;
    }
}
