/// <summary>
/// Pairs a purchase id with its receipt string, both public fields.
/// </summary>
[System.Serializable]
public class Purchase {
	public string id;
	public string receipt;

	public Purchase(string iapId, string iapReceipt) {
		id = iapId;
		receipt = iapReceipt;
	}
}
