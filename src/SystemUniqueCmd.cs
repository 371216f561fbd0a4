/*
 * Sets the state of the unique named by args[1] to args[2], both parsed case-insensitively; an
 * unknown name makes Enum.Parse throw.
 */
using System;
using System.Collections;

class SystemUniqueCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip)
	{
		var cId = Enum.Parse<UniqueID>(args[1], true);
		var state = Enum.Parse<UniqueState>(args[2], true);
		FluffySession.SetUniqueState(cId, state);
		return null;
	}
}
