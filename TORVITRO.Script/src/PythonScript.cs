/*
 * Runs Python code through an IronPython engine against one scope that lives as long as the
 * object, so variables set by one run are seen by later runs and by the lookup and call methods.
 * Each execute compiles the code, points printed and error output at a fresh in-memory stream, and
 * runs it in that scope. Members are reached through the engine's object operations: look them up,
 * then invoke them.
 */
global using PythonScript = TORVITRO.Script.PythonScript;

using Microsoft.Scripting.Hosting;
using System;
using System.IO;
using System.Text;
using IronPython.Hosting;

namespace TORVITRO.Script
{
    /// <summary>
    /// The IronPython sibling of RubyScript.
    /// </summary>
    public class PythonScript : Script
    {
        private ScriptEngine _engine;
        /// <summary>
        /// The single scope shared by every run, SetVariable, GetSymbol and instanciate; nothing
        /// here clears it.
        /// </summary>
        private ScriptScope _scope;

        private MemoryStream _memoryStreamError;


        public PythonScript()
        {
            _engine = Python.CreateEngine();
            _scope = _engine.CreateScope();
            _memoryStreamError = new MemoryStream();
        }


        /// <summary>
        /// The same code as Entete: it runs ahead of every Execute.
        /// </summary>
        public string Header
        {
            get { return Entete; }
            set { Entete = value; }
        }


        public override void SetVariable(Object name, Object value)
        {
            // The name is turned into text with ToString, so any object can serve as a key;
            // setting an existing name again replaces its value.
            _scope.SetVariable(name.ToString(), value);
        }


        public Object GetSymbol(String name)
        {
            return _scope.GetVariable(name);
        }


        /// <summary>
        /// Calls the function name held by module (a module, class or object) with the arguments.
        /// </summary>
        public Object Call(Object module, String name, params Object[] arguments)
        {
            ObjectOperations operations = _engine.Operations;
            return operations.Invoke(operations.GetMember(module, name), arguments);
        }


        protected override Object execute(String code)
        {
            ScriptSource source = _engine.CreateScriptSourceFromString(code, Microsoft.Scripting.SourceCodeKind.AutoDetect);
            CompiledCode compiledSource = source.Compile();
            // The old stream is disposed and replaced so text captured by an earlier run cannot
            // leak into this run's result.
            _memoryStreamError.Dispose();
            _memoryStreamError = new MemoryStream();
            // Printed text and error text share one stream and become the result when the code
            // itself gives none.
            _engine.Runtime.IO.SetOutput(_memoryStreamError, Encoding.UTF8);
            _engine.Runtime.IO.SetErrorOutput(_memoryStreamError, Encoding.UTF8);
            Object result = compiledSource.Execute(_scope);
            // Only a null result falls back to captured text; a run that printed nothing returns
            // null.
            if (result == null)
            {
                byte[] bytes = _memoryStreamError.ToArray();
                String text = Encoding.UTF8.GetString(bytes);
                if (text.Length > 0)
                {
                    return text;
                }
                return null;
            }
            return result;
        }


        protected override Object instanciate(String variable)
        {
            // Invokes the named variable with no arguments, as calling a class yields an instance.
            return _engine.Operations.Invoke(_scope.GetVariable(variable));
        }


        protected override Object method(Object variable, String method_name, params Object[] parameters)
        {
            ObjectOperations operations = _engine.Operations;
            Object member = operations.GetMember(variable, method_name);
            try
            {
                return operations.Invoke(member, parameters);
            }
            catch (Exception e)
            {
                // Failures in the call come back as the returned exception object, while a failed
                // member lookup above still throws.
                return e;
            }
        }


        protected override Object method(Object variable, String method_name)
        {
            ObjectOperations operations = _engine.Operations;
            return operations.Invoke(operations.GetMember(variable, method_name));
        }
    }
}
