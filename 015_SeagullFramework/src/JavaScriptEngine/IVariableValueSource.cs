namespace Seagull.Framework.JavaScriptEngine
{
   /// <summary>
   /// Where the engine helper reads and writes the variables scripts name.
   /// </summary>
   public interface IVariableValueSource
   {
      object GetValue(string name);
      void SetValue(string name, object value);
   }
}
