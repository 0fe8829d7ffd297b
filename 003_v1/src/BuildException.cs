/// <summary>
/// Exception used by the build code; FieldInfoBuffer.AddField throws it when given a null field.
/// </summary>
internal sealed class BuildException : System.Exception {
	public BuildException() {
	}

	public BuildException(string message) : base(message) {
	}

	public BuildException(string message, System.Exception innerException) : base(message, innerException) {
	}
}
