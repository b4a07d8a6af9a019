/// <summary>
/// Five labels for whether a network is open or protected, and how its connection ended.
/// </summary>
public enum NetworkState {
	
	Open,
	ProtectedHaveKey,
	ProtectedNoKey,
	DirectConnection,
	RedirectedConnection
}
