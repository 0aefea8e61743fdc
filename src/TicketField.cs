/*
 * Pairs a numeric field id with its string value.
 */
using System;

[Serializable]
public class TicketField {
	public long id;
	public string value;

	public TicketField() {

	}
	public TicketField(long _id, string _value) {
		id = _id;
		value = _value;
	}
}
