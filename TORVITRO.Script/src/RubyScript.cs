/*
 * Runs code strings through the DLR engine from Ruby.CreateEngine against one shared scope, so
 * variables set through SetVariable stay visible to every later run. Each execute compiles the
 * code, points standard and error output at a fresh memory stream, then executes it. The other
 * members use the engine's ObjectOperations to call scope variables or object members.
 */
using Microsoft.Scripting.Hosting;
using System;
using System.IO;
using System.Text;
using IronRuby;

namespace TORVITRO.Script
{
    public class RubyScript : Script
    {
        private ScriptEngine _engine;
        private ScriptScope _scope;

        private MemoryStream _memoryStreamError;
        
        
        public RubyScript()
        {
            _engine = Ruby.CreateEngine();
            _scope = _engine.CreateScope();
            _memoryStreamError = new MemoryStream();
        }
        
        
        public override void SetVariable(Object name, Object value)
        {
            _scope.SetVariable(name.ToString(), value);
        }
        
        
        protected override Object execute(String code)
        {
            ScriptSource source = _engine.CreateScriptSourceFromString(code, Microsoft.Scripting.SourceCodeKind.AutoDetect);
            CompiledCode compiledSource = source.Compile();
            // Replacing the stream on every run keeps text printed by an earlier script out of
            // this result.
            _memoryStreamError.Dispose();
            _memoryStreamError = new MemoryStream();
            _engine.Runtime.IO.SetOutput(_memoryStreamError, Encoding.UTF8);
            _engine.Runtime.IO.SetErrorOutput(_memoryStreamError, Encoding.UTF8);
            Object result = compiledSource.Execute(_scope);
            // A script whose value is null but which printed text returns that text; one that
            // printed nothing returns null.
            if (result == null)
            {
                byte[] bytes = _memoryStreamError.ToArray();
                String e_string = Encoding.UTF8.GetString(bytes);
                if (e_string.Length > 0)
                {
                    return e_string; // If anything was written to the output then return it as the result
                }
                return null;
            }
            return result;
        }
        
        
        protected override Object instanciate(String variable)
        {
            // Calls the named scope variable with no arguments, such as a class object used to
            // build an instance.
            return _engine.Operations.Invoke(_scope.GetVariable(variable));
        }
        
        protected override Object method(Object variable, String method_name, params Object[] parameters)
        {
            ObjectOperations op_variable = _engine.Operations;
            // The member lookup sits outside the try, so a failed lookup still throws.
            Object obj_method_name = op_variable.GetMember(variable, method_name);
            
            try
            {
                Object result = op_variable.Invoke(obj_method_name, parameters);
                return result;
            }
            catch(Exception e)
            {
                // Failures during invocation come back as the result value, so callers must check
                // its type.
                return e;
            }
        }
        
        
        /// <summary>
        /// Unlike the overload with parameters, this one lets invocation exceptions propagate.
        /// </summary>
        protected override Object method(Object variable, String method_name)
        {
            ObjectOperations op_variable = _engine.Operations;
            Object obj_method_name = op_variable.GetMember(variable, method_name);
            return op_variable.Invoke(obj_method_name);
        }
    }
}
