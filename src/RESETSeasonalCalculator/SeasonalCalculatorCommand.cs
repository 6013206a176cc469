using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;

namespace RESETSeasonalCalculator
{
  /// <summary>
  /// The ArcMap command that opens the ET Seasonal Calculator panel.
  /// </summary>
  public class SeasonalCalculatorCommand : BaseCommand
  {
    private IApplication m_application;

    public override void OnCreate(object hook)
    {
      m_application = hook as IApplication;
    }

    public override void OnClick()
    {
      new CP(m_application).Show();
    }
  }
}
