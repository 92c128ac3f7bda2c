/*
 * Presents an indicator reading, a measurement-point reading and a work request, any of which may
 * be null, as one read-only view. Every constructor chains to the three-argument one, leaving
 * omitted parts null.
 */
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Inspections.Model;
using System.Collections.Generic;
using System.Linq;

namespace Gallenex.Mobile.Inspections.Interfaces
{
  public class ReadingWrapper
  {
    private IndicatorReading IndRead { get; }
    private MeasurementPointReading MpRead { get; }
    private WorkRequest Wr { get; }

    public ReadingWrapper(IndicatorReading r) : this(r, null, null) { }
    public ReadingWrapper(WorkRequest wr) : this(null, null, wr) { }
    public ReadingWrapper(IndicatorReading r, MeasurementPointReading mpr) : this(r, mpr, null) { }

    public ReadingWrapper(IndicatorReading r, MeasurementPointReading mpr, WorkRequest wr)
    {
      IndRead = r;
      MpRead = mpr;
      Wr = wr;
    }

    public IEnumerable<Image> Photos
    {
      get
      {
        // Photos are merged only when both readings and both photo lists exist, with
        // measurement-point photos first.
        if (MpRead != null && IndRead != null && MpRead.Photos != null && IndRead.Photos != null)
        {
          return MpRead.Photos.Concat(IndRead.Photos);
        }
        if (Wr != null)
        {
          return Wr?.Photos;
        }
        // A non-null measurement-point reading wins here even when its Photos is null, so
        // indicator photos are then not returned.
        return MpRead != null ? MpRead.Photos : IndRead?.Photos;
      }
    }
    public IndicatorReading IndicatorReading => IndRead;
    public CheckSheetRef Checksheet => IndRead?.CollectedOnChecksheet;
    public Indicator Indicator => IndRead?.IndicatorToRead;
    public Asset Asset => IndRead?.IndicatorToRead?.ParentAsset;
    public MeasurementPointRef MeasurementPoint => MpRead?.MeasurementPoint;
    public MeasurementPointReading MeasurementPointReading => MpRead;
    public WorkRequest WorkRequest => Wr;
    /// <summary>
    /// The asset's site comes first; the work request's site is used only when there is no asset or
    /// it has no site.
    /// </summary>
    public Site Site => Asset?.Site ?? Wr?.Site;
  }
}
