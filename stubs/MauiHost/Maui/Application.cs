// Stand-ins for Microsoft.Maui.Controls Application, Window and Page of the MAUI host: the host
// has one window; an alert is written to the host's log and answered with its cancel choice,
// since no one sits at the server to press a button; Quit stops the host.
using Microsoft.Extensions.Hosting;

namespace Microsoft.Maui.Controls;

public class Application(IHostApplicationLifetime omur)
{
    public static Application? Current { get; set; }

    public IReadOnlyList<Window> Windows { get; } = [new Window(new Page())];

    public void Quit() => omur.StopApplication();
}

public class Window(Page page)
{
    public Page Page { get; } = page;
}

public class Page
{
    public Task<bool> DisplayAlertAsync(string baslik, string mesaj, string kabul, string vazgec)
    {
        Console.Error.WriteLine($"[{baslik}] {mesaj}");
        return Task.FromResult(false);
    }
}
