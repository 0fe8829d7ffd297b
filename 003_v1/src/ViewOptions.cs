/*
 * Three small option objects built on the same pattern: each setter stores a value and calls
 * RequestUpdate only when it differs from the current one. Assign copies from an object of the
 * same type inside BeginUpdate/EndUpdate and passes any other source to the base. FontOptions owns
 * a LineOptions outline created with itself as parent and disposes it along with itself. Setting
 * Outline copies values into that owned instance instead of replacing it.
 */
using System.ComponentModel;

/// <summary>
/// Holds a line style and weight whose field defaults, Solid and 2, match their DefaultValue
/// attributes.
/// </summary>
internal sealed class LineOptions : UpdatableObject
{
	private Mode style = Mode.Solid;

	private int weight = 2;

	[DefaultValue(Mode.Solid)]
	internal Mode Style
	{
		get
		{
			return this.style;
		}
		set
		{
			SetStyle(value);
		}
	}

	[DefaultValue(2)]
	internal int Weight
	{
		get
		{
			return this.weight;
		}
		set
		{
			SetWeight(value);
		}
	}

	internal LineOptions(UpdatableObject parent)
		: base(parent)
	{
	}

	private void SetStyle(Mode value)
	{
		if (this.style != value)
		{
			this.style = value;
			RequestUpdate();
		}
	}

	private void SetWeight(int value)
	{
		if (this.weight != value)
		{
			this.weight = value;
			RequestUpdate();
		}
	}

	/// <summary>
	/// Copies both values through their setters, so only the values that differ call RequestUpdate;
	/// the finally keeps the update bracket paired if a setter throws.
	/// </summary>
	internal override void Assign(object source)
	{
		LineOptions x = source as LineOptions;
		if (x != null)
		{
			BeginUpdate();
			try
			{
				Style = ((LineOptions)source).Style;
				Weight = ((LineOptions)source).Weight;
			}
			finally
			{
				EndUpdate();
			}
			return;
		}
		// A source of any other type goes to the base Assign.
		base.Assign(source);
	}
}

/// <summary>
/// Holds the Enabled, bold, italic and underline flags together with an owned outline.
/// </summary>
internal sealed class FontOptions : UpdatableObject
{
	private bool enabled = true;

	private bool bold;

	private bool italic;

	private bool underline;

	private LineOptions outline;

	#region Properties

	[DefaultValue(true)]
	internal bool Enabled
	{
		get
		{
			return this.enabled;
		}
		set
		{
			SetEnabled(value);
		}
	}

	[DefaultValue(false)]
	internal bool Bold
	{
		get
		{
			return this.bold;
		}
		set
		{
			SetBold(value);
		}
	}

	[DefaultValue(false)]
	internal bool Italic
	{
		get
		{
			return this.italic;
		}
		set
		{
			SetItalic(value);
		}
	}

	[DefaultValue(false)]
	internal bool Underline
	{
		get
		{
			return this.underline;
		}
		set
		{
			SetUnderline(value);
		}
	}

	[TypeConverter(typeof(ExpandableObjectConverter))]
	internal LineOptions Outline
	{
		get
		{
			return this.outline;
		}
		set
		{
			SetOutline(value);
		}
	}

	#endregion

	internal FontOptions(UpdatableObject parent)
		: base(parent)
	{
		// The outline is created once with this object as parent; later sets copy into it, so the
		// reference never changes.
		this.outline = new LineOptions(this);
	}

	public override void Dispose()
	{
		// The null check guards against disposing an outline that was never built.
		if (this.outline != null)
			this.outline.Dispose();
		base.Dispose();
	}

	#region Methods

	private void SetEnabled(bool value)
	{
		bool curValue = value;
		bool oldValue = this.enabled;
		if (curValue != oldValue)
		{
			this.enabled = value;
			RequestUpdate();
		}
	}

	private void SetItalic(bool value)
	{
		bool curValue = value;
		bool oldValue = this.italic;
		if (curValue != oldValue)
		{
			this.italic = value;
			RequestUpdate();
		}
	}

	private void SetBold(bool value)
	{
		bool curValue = value;
		bool oldValue = this.bold;
		if (curValue != oldValue)
		{
			this.bold = value;
			RequestUpdate();
		}
	}

	private void SetUnderline(bool value)
	{
		bool curValue = value;
		bool oldValue = this.underline;
		if (curValue != oldValue)
		{
			this.underline = value;
			RequestUpdate();
		}
	}

	/// <summary>
	/// Copies values rather than storing value, so the caller keeps its own instance and this one
	/// keeps its parent.
	/// </summary>
	private void SetOutline(LineOptions value)
	{
		this.outline.Assign(value);
	}

	internal override void Assign(object source)
	{
		FontOptions x = source as FontOptions;
		if (x != null)
		{
			BeginUpdate();
			try
			{
				FontOptions src = (FontOptions)source;
				Enabled = src.Enabled;
				Bold = src.Bold;
				Italic = src.Italic;
				Underline = src.Underline;
				// Goes through SetOutline, so the outline's own Assign runs nested inside this
				// object's update bracket.
				Outline = src.Outline;
			}
			finally
			{
				EndUpdate();
			}
			return;
		}
		base.Assign(source);
	}

	#endregion
}

/// <summary>
/// Holds Visible, default true, and Wrapped, default false; each setter calls RequestUpdate only on
/// a change.
/// </summary>
internal sealed class ViewOptions : UpdatableObject
{
	private bool visible = true;

	private bool wrapped;

	[DefaultValue(true)]
	internal bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			SetVisible(value);
		}
	}

	[DefaultValue(false)]
	internal bool Wrapped
	{
		get
		{
			return this.wrapped;
		}
		set
		{
			SetWrapped(value);
		}
	}

	internal ViewOptions(UpdatableObject parent)
		: base(parent)
	{
	}

	/// <summary>
	/// Copies both flags inside an update bracket when the source is a ViewOptions; any other
	/// source goes to the base Assign.
	/// </summary>
	internal override void Assign(object source)
	{
		ViewOptions x = source as ViewOptions;
		if (x != null)
		{
			BeginUpdate();
			try
			{
				Visible = ((ViewOptions)source).Visible;
				Wrapped = ((ViewOptions)source).Wrapped;
			}
			finally
			{
				EndUpdate();
			}
			return;
		}
		base.Assign(source);
	}

	private void SetVisible(bool value)
	{
		bool curValue = value;
		bool oldValue = this.visible;
		if (curValue != oldValue)
		{
			this.visible = value;
			RequestUpdate();
		}
	}

	private void SetWrapped(bool value)
	{
		bool curValue = value;
		bool oldValue = this.wrapped;
		if (curValue != oldValue)
		{
			this.wrapped = value;
			RequestUpdate();
		}
	}
}
