namespace PrireFen.IxraVo
{
using System;

/// <summary>
/// Exception that carries only a message string to the base Exception.
/// </summary>
public class IxraVoLoopNotFoundException : Exception
{
	public IxraVoLoopNotFoundException(string msg_) : base(msg_)
	{
	}
}

}
