using LORVEVEX.Common;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests {
	public class StartTests : GameTest {
		[Fact]
		public void TheProgramStartsInRootWithItsRootLogic() {
			Start();
			Assert.Contains("[scene] loaded \"root\"", Log);
			Assert.NotNull(RootLogic.Instance);
			Assert.NotNull(RootLogic.Player);
		}
	}
}
