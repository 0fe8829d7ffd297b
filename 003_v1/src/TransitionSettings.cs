/*
 * Holds four scalar settings and six nested option objects, which it creates with itself as owner
 * and later disposes. Scalar setters call RequestUpdate only when the value changes. Option
 * setters copy the given object into the owned instance through Assign, so the references stay
 * fixed. Assign copies every value between BeginUpdate and EndUpdate, then always passes the
 * source on to base.Assign.
 */
using System.ComponentModel;

internal sealed class TransitionSettings:UpdatableObject
{
bool reverse;
ViewOptions speed;
FontOptions depth;
LineOptions curve;
ViewOptions latency;
LineOptions gain;
int offset;
ViewOptions tail;
/// <summary>
/// These defaults match the field initial values: offset 0, enabled true, mode 2 and reverse false.
/// </summary>
[DefaultValue(0)]
internal int Offset{get{return(offset);}set{SetOffset(value);}}	
[DefaultValue(true)]
internal bool Enabled{get{return(enabled);}set{SetEnabled(value);}}	
[DefaultValue(2)]
internal int Mode{get{return(mode);}set{SetMode(value);}}	
[DefaultValue(false)]
internal bool Reverse{get{return(reverse);}set{SetReverse(value);}}	
[TypeConverter(typeof(ExpandableObjectConverter))]
internal ViewOptions Speed{get{return(speed);}set{SetSpeed(value);}}	
[TypeConverter(typeof(ExpandableObjectConverter))]
internal FontOptions Depth{get{return(depth);}set{SetDepth(value);}}	
[TypeConverter(typeof(ExpandableObjectConverter))]
internal LineOptions Curve{get{return(curve);}set{SetCurve(value);}}	
[TypeConverter(typeof(ExpandableObjectConverter))]
internal ViewOptions Latency{get{return(latency);}set{SetLatency(value);}}	
[TypeConverter(typeof(ExpandableObjectConverter))]
internal LineOptions Gain{get{return(gain);}set{SetGain(value);}}	
[TypeConverter(typeof(ExpandableObjectConverter))]
internal ViewOptions Tail{get{return(tail);}set{SetTail(value);}}	
bool enabled = true;
int mode = 2;
	/// <summary>
	/// The option objects must exist before any setter runs, because each option setter calls
	/// Assign on them.
	/// </summary>
	internal TransitionSettings(UpdatableObject AOwner) : base(AOwner)
	{
	speed = new ViewOptions(this);
	depth = new FontOptions(this);
	curve = new LineOptions(this);
	latency = new ViewOptions(this);
	gain = new LineOptions(this);
	tail = new ViewOptions(this);
}
	/// <summary>
	/// The owned option objects are disposed in reverse creation order before the base.
	/// </summary>
	public override void Dispose()
{
	tail.Dispose();
	gain.Dispose();
	latency.Dispose();
	curve.Dispose();
	depth.Dispose();
	speed.Dispose();
      base.Dispose();
    }
private void SetOffset(int value)
	{if(offset != value){offset = value;RequestUpdate();}}
	/// <summary>
	/// The value is copied into the existing object rather than replacing it, so the instance
	/// disposed later is the one created here.
	/// </summary>
	private void SetDepth(FontOptions AValue)
	{
		depth.Assign(AValue);
	}
	
	private void SetLatency(ViewOptions AValue)
	{
		latency.Assign(AValue);
	}
	
	private void SetGain(LineOptions AValue)
	{
		gain.Assign(AValue);
	}
	
	private void SetMode(int value)
	{
	if(value != mode){mode = value;RequestUpdate();}
	}
	
	private void SetEnabled(bool value)
	{
	if(value != enabled){enabled = value;RequestUpdate();}
	}
	
	private void SetSpeed(ViewOptions AValue)
	{
		speed.Assign(AValue);
	}
	
	private void SetCurve(LineOptions AValue)
	{
		curve.Assign(AValue);
	}
	
	private void SetReverse(bool value)
	{
	if(value != reverse){reverse = value;RequestUpdate();}
	}
	
	/// <summary>
	/// Unlike CommandQueue.Assign, base.Assign runs after the copies and for every source,
	/// including sources of other types.
	/// </summary>
	internal override void Assign(object source)
	{
		TransitionSettings tmp = source as TransitionSettings;
		
		if (tmp != null) 
		
		{BeginUpdate();try{
			Enabled = ((TransitionSettings)source).Enabled;
			Reverse = ((TransitionSettings)source).Reverse;
			Mode = ((TransitionSettings)source).Mode;
			Offset = ((TransitionSettings)source).Offset;
			Speed = ((TransitionSettings)source).Speed;
			Depth = ((TransitionSettings)source).Depth;
			Curve = ((TransitionSettings)source).Curve;
			Latency = ((TransitionSettings)source).Latency;
			Gain = ((TransitionSettings)source).Gain;
			Tail = ((TransitionSettings)source).Tail;
		}
		finally
		{EndUpdate();}}
		
		base.Assign(source);
	}
	
	private void SetTail(ViewOptions AValue)
	{
		tail.Assign(AValue);
	}
}
