// Replacement for the host application's logger (Aurora.Api.Logger): one line per message on the
// console with time, level, logger name, where and text.
using System;

namespace Aurora.Api
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        private void Write(string level, string msg, string where)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {_name}{(where == null ? "" : "." + where)}: {msg}");
        }

        public void I(string msg, string where = null) => Write("I", msg, where);
        public void E(string msg, string where = null) => Write("E", msg, where);
        public void W(string msg, string where = null) => Write("W", msg, where);
        public void D(string msg, string where = null) => Write("D", msg, where);
        public void V(string msg, string where = null) => Write("V", msg, where);
        public void FuncE(string msg, string where = null) => Write("E", msg, where);
    }
}
