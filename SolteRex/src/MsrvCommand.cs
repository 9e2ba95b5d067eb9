using System;

namespace SolteRex
{
/// <summary>
/// Текст байта результата из ответа прибора на команду; коды совпадают с CommandResultType.
/// </summary>
public static class MsrvCommand
{
	public static string GetText(MsrvCommandResult result)
	{
		return Attributes.ToText((Enum)(CommandResultType)result);
	}
}
}
