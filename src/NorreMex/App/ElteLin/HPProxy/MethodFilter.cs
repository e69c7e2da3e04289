namespace NorreMex.App.ElteLin.HPProxy {
	/// <summary>
	/// HTTP request methods.
	/// </summary>
	public enum MethodFilter {
		Head,
		Get,
		Post,
	}
}
