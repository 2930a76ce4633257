namespace Seagull.Framework.Logging.Targets
{
   using global::NLog.Targets;

   /// <summary>
   /// Colored console log target class
   /// </summary>
   /// <seealso cref="LoggerTarget"/>
   public class LoggerColoredConsoleLogTarget : LoggerTarget
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="LoggerColoredConsoleLogTarget"/> class.
      /// </summary>
      public LoggerColoredConsoleLogTarget()
      {
         // Fixed target name; configuration code can still overwrite it through the Name property.
         Name = "ColoredConsoleTarget";
      }

      /// <summary>
      /// Creates the colored console log target.
      /// </summary>
      /// <returns>ColoredConsoleTarget object</returns>
      public override Target CreateTarget()
      {
         // Copies the layout at creation time, so later changes to Layout do not affect a target
         // that already exists.
         var target = new ColoredConsoleTarget { Layout = Layout };

         // The Error rule must come first; an error also satisfies the Warn condition, so swapping
         // the two rules would paint errors yellow.
         target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level >= LogLevel.Error", ConsoleOutputColor.White, ConsoleOutputColor.Red));
         target.RowHighlightingRules.Add(new ConsoleRowHighlightingRule("level >= LogLevel.Warn", ConsoleOutputColor.Yellow, ConsoleOutputColor.DarkBlue));

         return target;
      }
   }
}
