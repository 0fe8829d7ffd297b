/*
 * Buffers formatting requests as ReportRecord entries and writes them later, choosing line breaks
 * so the output fits within MaxWidth. The On* overrides, AddWidth and RemoveWidth only enqueue
 * records. RunPending, called from OnBegin and OnWriteDefault, does the writing: it scans the
 * queue, picks the best-scoring break or indent candidate before the overflow point, and writes
 * everything ahead of it. It then writes DefaultMarker and pads the line. FixedTiming decides
 * whether the existing line width counts toward the limit, and SplitAllowed changes how pushed
 * widths are computed.
 */
using System;
using System.Collections;

internal sealed class CommandQueue:TextFormatter
{
bool splitAllowed;
bool fixedTiming;
internal bool SplitAllowed{get{return(splitAllowed);}set{SetSplitAllowed(value);}}	
internal bool FixedTiming{get{return(fixedTiming);}set{SetFixedTiming(value);}}	

	/// <summary>
	/// Records wait here in arrival order until RunPending writes them, and ClearBuffer empties the
	/// list.
	/// </summary>
	private ArrayList pending = new ArrayList();
	
	internal CommandQueue(UpdatableObject AOwner) : base(AOwner)
	{
	}
	
	/// <summary>
	/// EndUpdate sits in finally, so it still runs if a copy throws; a source of any other type
	/// goes only to base.Assign.
	/// </summary>
	internal override void Assign(object source)
	{
		CommandQueue tmp = source as CommandQueue;
		
		if (tmp != null) 
		
		{BeginUpdate();try{
			base.Assign (source);
			
				SplitAllowed = ((CommandQueue)source).SplitAllowed;
				FixedTiming = ((CommandQueue)source).FixedTiming;
				
		}
		finally
		{EndUpdate();}}
		else
		base.Assign(source);
	}

	/// <summary>
	/// The record's width comes from label, and a null or empty value falls back to label as the
	/// written text. Every writer below passes "", so Description always equals the caption.
	/// </summary>
	protected ReportRecord EnqueueText(String label, String value) 
	{
	ReportRecord element = new ReportRecord();
	
	element.Target = Stage.Text;
	element.Label = label;
	element.MaxValue = MeasureText(label);
	
	if (!string.IsNullOrEmpty(value))
	element.Description = value;
	else element.Description = label;
	
	pending.Add(element);
	
	return element;
	}
	
	/// <summary>
	/// RunPending takes the highest score, and rest is the room left on the line. When rest drops
	/// below 10 it is compressed toward 10. For Count 2, position 85 of 100 gives rest 15 and a
	/// score of 70; position 95 gives rest 10.5 and a score of 79, so breaks nearer the limit win.
	/// </summary>
	private Double BreakScore(ReportRecord element, Double position, Double limit)
	{
		Double rest = limit - position;
		
		if (rest < 10)
			rest = 10 + rest / 10;
		
		return 100 - element.Count * rest;
	}
	
	protected void RunPending()
	{
		while (pending.Count > 0)
		{
			ReportRecord BestBreak = null;
			Double BestScore = 0;
			Double Width = 0;
			
			int i = 0;
			
			// The overflowing element is still weighed as a break candidate, because the candidate
			// test runs before the width test.
			while (i < pending.Count)
			{
				ReportRecord Element = (ReportRecord)pending[i];
				
				if (Element.Target == Stage.LineBreak || Element.Target == Stage.Indent)
				{
					// A line break with Count -1 is never a candidate.
					if (Element.Target != Stage.LineBreak || Element.Count != -1)
					{
						Double Score;
						
						if (FixedTiming)
							Score = BreakScore(Element, Width, MaxWidth);
						else
							Score = BreakScore(Element, CurrentWidth() + Width, MaxWidth);
						
						// Using <= lets a later candidate with an equal score replace an earlier
						// one.
						if (BestBreak == null || BestScore <= Score)
						{
							BestBreak = Element;
							BestScore = Score;
						}
					}
				}
				
				Double ElementWidth = Element.MaxValue;
				
				if (FixedTiming)
				{
					if (!(Width + ElementWidth <= MaxWidth))
						break;
				}
				else
				{
					if (!(CurrentWidth() + Width + ElementWidth <= MaxWidth))
						break;
				}
				
				Width = Width + ElementWidth;
				i++;
			}
			
			// When the whole queue fits, no break is taken and the loop below writes every record.
			if (i == pending.Count)
				BestBreak = null;
			
			Width = CurrentWidth();
			
			// Records are written and removed until the chosen break reaches the head. Indent
			// records that arrive here match no case and are simply dropped.
			while (pending.Count > 0 && (BestBreak == null || pending[0] != (object)BestBreak))
			{
				ReportRecord Element = (ReportRecord)pending[0];
				
				switch (Element.Target)
				{	
					case Stage.Text:
						{
						AppendText(Element.Description);
						Width = Width + Element.MaxValue;
						break;
						}
				
					case Stage.LineBreak:
						{
						AppendText(Element.Description);
						Width = Width + Element.MaxValue;
						break;
						}
				
					case Stage.PushWidth:
						{
						if (!SplitAllowed)
							PushWidth(Element.MinValue);
						else
							if (Element.MinValue > 0)
							{
								// With splitting on, the pushed width is the width added in this
								// pass rather than MinValue. It gets 1 more when the first record
								// after the leading indent, push and pop run is a line break.
								Double Shift = Width - CurrentWidth();

								if (pending.Count > 1)
								{
									int FirstRun = 0;

									while (FirstRun < pending.Count && (((ReportRecord)pending[FirstRun]).Target == Stage.Indent ||
										(((ReportRecord)pending[FirstRun]).Target == Stage.PushWidth || ((ReportRecord)pending[FirstRun]).Target == Stage.PopWidth)))
										FirstRun++;

									if (FirstRun < pending.Count && ((ReportRecord)pending[FirstRun]).Target == Stage.LineBreak)
										Shift = Shift + 1;
								}
								PushWidth(Shift);
							}
							else
								PushWidth(Element.MinValue);
						
						break;
						}
				
					case Stage.PopWidth:
						{
						PopWidth();
						break;
						}
				}

				pending.RemoveAt(0);
			}
			
			// Without a break the inner loop has already emptied the queue, so the outer loop
			// ends.
			if (BestBreak == null)
				continue;
			
			// The chosen break record is dropped, and DefaultMarker plus padding are written in
			// its place.
			pending.RemoveAt(0);
			
			AppendText(DefaultMarker);
			
			PadLine();
		}
	}
	
	protected override void ClearBuffer()
	{
		base.ClearBuffer ();
		
		// Queued records are dropped so they cannot be written after a reset.
		pending.Clear();
	}

	protected override void OnBegin()
	{
		RunPending();
		
		base.OnBegin ();
	}

	protected override void OnNewLine(int AID)
	{
		// AID becomes the record's Count, which weights BreakScore; a Count of -1 excludes the
		// record as a candidate.
		ReportRecord element = new ReportRecord();
		
		element.Target = Stage.LineBreak;
		
		element.Count = AID;
		element.MaxValue = MeasureText(StringTable.Get(17075));
		element.Description = StringTable.Get(17075);
		
		pending.Add(element);
	}

	protected override void OnWriteDefault()
	{
		// The queue is flushed first so the marker lands after all earlier records.
		RunPending();
		
		AppendText (DefaultMarker);
	}

	protected override void OnIndent(int ALine)
	{
		// Indent records add no width and serve only as break candidates, weighted by ALine.
		ReportRecord element = new ReportRecord();
		
		element.Target = Stage.Indent;
		element.Count = ALine;
		element.MaxValue = 0;
		
		pending.Add(element);
	}

	protected override void OnWriteCased(string ACaption)
	{
		EnqueueText(ACaption, "");
	}

	protected override void OnWriteParagraph(string ACaption)
	{
		EnqueueText(ACaption, "");
	}

	protected override void OnWriteHeading(string ACaption)
	{
		EnqueueText(ACaption, "");
	}

	protected override void OnWriteItem(string ACaption)
	{
		EnqueueText(ACaption, "");
	}

	protected override void OnWriteQuote(string ACaption)
	{
		EnqueueText(ACaption, "");
	}

	protected override void OnWriteCode(string ACaption)
	{
		EnqueueText(ACaption, "");
	}

	/// <summary>
	/// MaxValue is 0, so a push never counts toward line width; the argument is kept in MinValue.
	/// </summary>
	internal override void AddWidth(double ARecordsPerSecond)
	{
		ReportRecord element = new ReportRecord();
		
		element.Target = Stage.PushWidth;
		element.MinValue = ARecordsPerSecond;
		element.MaxValue = 0;
		
		pending.Add(element);
	}

	internal override void RemoveWidth()
	{
		ReportRecord element = new ReportRecord();
		
		element.Target = Stage.PopWidth;
		
		element.MaxValue = 0;
		
		pending.Add(element);
	}

	/// <summary>
	/// An update is requested only when the flag actually changes.
	/// </summary>
	private void SetSplitAllowed(bool value)
	{if(splitAllowed != value){splitAllowed = value;RequestUpdate();}}
	private void SetFixedTiming(bool value)
	{if(fixedTiming != value){fixedTiming = value;RequestUpdate();}}
}
