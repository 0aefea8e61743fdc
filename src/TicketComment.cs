/*
 * Holds one comment body, set through the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class TicketComment {
	public string body;

	public TicketComment(string _body) {
		body = _body;
	}
}
