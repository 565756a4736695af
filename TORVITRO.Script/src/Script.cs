using System;
using Microsoft.Scripting;

namespace TORVITRO.Script
{
    /// <summary>
    /// A script engine with one scope. Subclasses bind it to a language (RubyScript,
    /// PythonScript); this class runs code through them and keeps the state of the last run.
    /// </summary>
    public abstract class Script
    {
        private SyntaxErrorException exception;
        private bool error;
        private bool processed;
        private bool hasExpression;

        /// <summary>
        /// Code run ahead of every Execute, such as imports and search paths.
        /// </summary>
        public string Entete { get; set; }

        /// <summary>
        /// The error of the last run, with its line and column; null when it went through.
        /// Errors that are no syntax errors are wrapped, so their position reads 0.
        /// </summary>
        public SyntaxErrorException Exception
        {
            get { return exception; }
        }

        public bool HasException
        {
            get { return exception != null; }
        }

        /// <summary>
        /// True when the last run failed.
        /// </summary>
        public bool Error
        {
            get { return error; }
        }

        /// <summary>
        /// True when the last run went through to the end.
        /// </summary>
        public bool Processed
        {
            get { return processed; }
        }

        /// <summary>
        /// True when the last Expression2 gave a value.
        /// </summary>
        public bool HasExpression
        {
            get { return hasExpression; }
        }

        public abstract void SetVariable(Object name, Object value);

        protected abstract Object execute(String code);

        protected abstract Object instanciate(String variable);

        protected abstract Object method(Object variable, String method_name, params Object[] parameters);

        protected abstract Object method(Object variable, String method_name);

        /// <summary>
        /// Runs the header and then code in the scope.
        /// </summary>
        public Object Execute(String code)
        {
            return Run(Entete == null ? code : Entete + "\n" + code);
        }

        /// <summary>
        /// Runs an expression in the scope and gives its value.
        /// </summary>
        public Object Evaluate(String expression)
        {
            return Run(expression);
        }

        /// <summary>
        /// Runs one console entry and gives its value.
        /// </summary>
        public Object Expression2(String code)
        {
            Object result = Run(code);
            hasExpression = result != null;
            return result;
        }

        /// <summary>
        /// Calls the script function of that name without arguments.
        /// </summary>
        public Object Call(String name)
        {
            return Run(name + "()");
        }

        public Object Instanciate(String variable)
        {
            return instanciate(variable);
        }

        public Object Method(Object variable, String method_name)
        {
            return method(variable, method_name);
        }

        public Object Method(Object variable, String method_name, params Object[] parameters)
        {
            return method(variable, method_name, parameters);
        }

        private Object Run(String code)
        {
            exception = null;
            error = false;
            processed = false;
            try
            {
                Object result = execute(code);
                processed = true;
                return result;
            }
            catch (SyntaxErrorException e)
            {
                exception = e;
                error = true;
                return null;
            }
            catch (System.Exception e)
            {
                exception = new SyntaxErrorException(e.Message, e);
                error = true;
                return null;
            }
        }
    }
}
