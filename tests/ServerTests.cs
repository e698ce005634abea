using Pelvoza;
using PelvoZa;
using Xunit;

[Collection("App")]
public class ServerTests(AppFixture app)
{
    [Fact]
    public async Task QueuedCommandComesBackOnceAndItsCompletionIsKept()
    {
        var id = app.Queue("Redirect", new { RedirectAction = "order" });
        var command = await WebServices.GetDeviceCommand();
        Assert.Equal(id, command.CommandId);
        Assert.Equal(DeviceCommandType.Redirect, command.DeviceCommandType);
        Assert.Equal("{\"RedirectAction\":\"order\"}", command.CommandData);
        Assert.Null(await WebServices.GetDeviceCommand());

        Assert.True(await WebServices.DeviceCommandComplete(new DeviceCommandComplete { CommandId = id, UtcReceiveDate = DateTime.UtcNow }));
        Assert.True(app.Server.CompletedCommands.ContainsKey(id));
    }
}
