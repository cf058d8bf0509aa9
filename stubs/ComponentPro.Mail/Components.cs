// Stands in for the installed mail product's ComponentPro.Mail.dll: the components the mail
// package puts into the toolbox. Copied into a product root's bin\Net2_0 folder.
using System.ComponentModel;

namespace ComponentPro.Net.Mail
{
    public class Imap : Component
    {
    }

    public class Pop3 : Component
    {
    }

    public class Smtp : Component
    {
    }
}
