/*
 * Pools JavaScriptEngine instances behind a lazily created singleton, so callers reuse engines
 * instead of building one per use. AcquireEngine hands out the most recently returned idle engine,
 * or a new one when none is idle. ReleaseEngine resets a returned engine and keeps it or disposes
 * it. Both take _lockObj, so the idle list can be shared across threads.
 */
using System;
using System.Collections.Generic;

namespace Seagull.Framework.JavaScriptEngine
{
    public class JavaScriptEnginePool
    {
        #region Singleton

        private static readonly Lazy<JavaScriptEnginePool> _instance =
            new Lazy<JavaScriptEnginePool>(() => new JavaScriptEnginePool());

        private JavaScriptEnginePool()
        {
        }

        public static JavaScriptEnginePool Instance
        {
            get { return _instance.Value; }
        }

        #endregion

        private object _lockObj = new object();

        private List<JavaScriptEngine> _availableEngines = new List<JavaScriptEngine>();

        public JavaScriptEngine AcquireEngine()
        {
            lock (_lockObj)
            {
                var engineCount = _availableEngines.Count;
                if (engineCount > 0)
                {
                    var engine = _availableEngines[engineCount - 1];
                    _availableEngines.RemoveAt(engineCount - 1);
                    return engine;
                }

                return new JavaScriptEngine();
            }
        }

        public void ReleaseEngine(JavaScriptEngine engine)
        {
            if (engine == null)
            {
                return;
            }

            lock (_lockObj)
            {
                // An engine whose Reset fails is disposed. The list accepts engines while it holds
                // five or fewer, so at most six sit idle.
                if (!engine.Reset() || _availableEngines.Count > 5)
                {
                    engine.Dispose();
                }
                else
                {
                    _availableEngines.Add(engine);
                }
            }
        }
    }
}
