/*
 * Saves a form's position and size under keys prefixed with the form's Name in the viConfigHandler
 * appSettings store, and restores them on a later run once SaveLayout has written a true FirstTime
 * flag.
 */
using System.Windows.Forms;
using System.IO;

namespace bradato.foundation.config
{
  public class viFormConfigHandler
  {
    public viFormConfigHandler()
    {
    }

    public static void LoadLayout(Form form)
    {
      // Until that flag is stored the form keeps its designer bounds; the defaults below only
      // cover single missing keys.
      if (viConfigHandler.ReadBool(form.Name+"FirstTime", false))
      {
        form.Left = viConfigHandler.ReadInt(form.Name+"WndPosX", 0);
        form.Top = viConfigHandler.ReadInt(form.Name+"WndPosY", 0);
        form.Height = viConfigHandler.ReadInt(form.Name+"WndHeight", 400);
        form.Width = viConfigHandler.ReadInt(form.Name+"WndWidth", 500);
      }
    }

    public static void SaveLayout(Form form)
    {
      viConfigHandler.WriteInt(form.Name+"WndPosX", form.Left);
      viConfigHandler.WriteInt(form.Name+"WndPosY", form.Top);
      viConfigHandler.WriteInt(form.Name+"WndHeight", form.Height);
      viConfigHandler.WriteInt(form.Name+"WndWidth", form.Width);

      viConfigHandler.WriteBool(form.Name+"FirstTime", true);
    }

    public static string GetAppDirectory()
    {
      return Path.GetDirectoryName(Application.ExecutablePath);
    }
  }
}
