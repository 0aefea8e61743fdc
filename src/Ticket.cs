/*
 * Ticket body with subject, comment, requester and custom fields; type defaults to problem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Ticket {
	public string subject;
	public TicketComment comment;
	public int requester_id;
	public string type = "problem";
	public List<TicketField> custom_fields = new List<TicketField>();
}
