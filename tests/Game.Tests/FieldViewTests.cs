using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A catalogue level's field view, built by the Level scene (LevelScreen.LoadViews → FieldView)
/// under the engine stand-in through the view factories.
/// </summary>
[Collection("Engine")]
public class FieldViewTests : System.IDisposable
{
    public void Dispose()
    {
        LevelRoundFlow.Instance.Clear();
        TestCatalog.Finish();
    }

    [Theory]
    [InlineData(2)] // line, bomb and colour bomb bricks
    [InlineData(3)] // shells, markers
    public void EveryCellElementAndBrickOfTheLevelGetsItsView(int levelId)
    {
        var m = new Match3Level(levelId);
        var fieldView = Object.FindObjectOfType<FieldView>();
        Assert.Same(fieldView, m.Field.listener);
        foreach (var cell in m.Field.cells.Where(c => c.isEnabled))
        {
            Assert.NotNull(fieldView.GetCellView(cell));
            Assert.All(cell.elements, e => Assert.NotNull(e.listener));
            if (cell.fixedBrick == null)
                continue;
            var brickView = Assert.IsType<BrickView>(cell.fixedBrick.listener);
            Assert.Same(brickView, fieldView.GetBrickView(cell.fixedBrick));
            Assert.IsType(BrickViewStateFactory.PopBrickViewState(cell.fixedBrick).GetType(), EngineHost.GetField(brickView, "_state"));
            Assert.Equal(cell.fixedBrick.BrickElement != null, EngineHost.GetField(brickView, "_brickElementView") != null);
        }
    }
}
