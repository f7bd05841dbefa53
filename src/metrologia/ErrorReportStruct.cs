/// <summary>
/// Mutable value type bundling one report entry: a range name, channel number, six double readings
/// and one flag.
/// </summary>
internal struct ErrorReportStruct
{
	public string RangeName;
	public int ChannelNumber;
	public double VoltageNumber;
	public double VoltageError;
	public double FreqDiskr;
	public double FreqGen;
	public double AmpModule;
	public double AmpTE01;
	public bool RealValue;
}
