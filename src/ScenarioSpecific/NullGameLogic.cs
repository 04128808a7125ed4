/*
 * Scene logic that adds nothing to BaseGameSceneLogic.
 */
using LORVEVEX.Common;

namespace LORVEVEX.ScenarioSpecific
{
	public class NullGameLogic : BaseGameSceneLogic
	{
	}
}
