using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Math
{
	public class VectorTests
	{
		[Fact]
		public void CrossOfUnitAxesIsThirdAxis()
		{
			Vector3 z = Vector3.CrossProduct(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
			Assert.Equal(1.0, z.Z);
		}
	}
}
