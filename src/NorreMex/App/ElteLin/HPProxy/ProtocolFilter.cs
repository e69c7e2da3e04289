namespace NorreMex.App.ElteLin.HPProxy {
	/// <summary>
	/// HTTP protocols.
	/// </summary>
	public enum ProtocolFilter {
		Http1_0,
		Http1_1,
	}
}
