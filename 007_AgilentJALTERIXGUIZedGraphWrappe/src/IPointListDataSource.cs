namespace Agilent.JALTERIX.GUI.ZedGraphWrapper
{
   /// <summary>
   /// Interface defines methods for IPointList-clouds used as signal-source.
   /// 
   /// The Interface supports polymorphism over all filters acting
   /// above different sources.
   /// 
   /// Two examples for sources are:
   /// <list type="bullet">
   /// <item>
   ///   <description>'EnhIPointList', ZedGraph-IPointListT - type; supports NUM-type-Generics at runtime</description>
   /// </item>
   /// <item>
   ///   <description>'MvdlFile, JALTERIX-library</description>
   /// </item>
   /// <item>
   ///   <description>'GeneralHandler', JALTERIX-library</description>
   /// </item>
   /// </list>
   /// </summary>
   public interface IPointListDataSource
   {
      /// <summary>
      /// handles the lenght of the filtered array
      /// </summary>
      int NumRawPoints { get; }

      /// <summary>
      /// ## handles the selection of the filtered array - no bounds checking ##
      /// </summary>
      /// <param name="pos">pos.x</param>
      /// <param name="x">value x relating to position x</param>
      /// <param name="y">value y relating to position x</param>
      /// <returns>success of action, false if operation failed</returns>
      bool GetRawPointAt(int pos, out double x, out double y);
   }
}
