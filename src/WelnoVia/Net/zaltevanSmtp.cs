/*
 * Sends one e-mail through System.Net.Mail, using server settings given to the constructor and
 * message fields set as public properties before SendMail. SendMail builds a MailMessage with
 * sender, recipients, subject, either an HTML alternate view with inline images or a plain Body,
 * and file attachments. It then configures an SmtpClient and sends. It returns true after a
 * successful send and false when a required field is empty. Exceptions come out wrapped in
 * zaltevanException, and the client and message are disposed in finally.
 */
using System;
using System.Net;	
using System.Net.Mail;
using System.Text;

namespace WelnoVia.Net
{
 public class zaltevanSmtp : zaltevanBase
 {
  private string _sHostName;
  private int _nPort;
  private string _sLogin;
  private string _sPassword;
  private string _sFromName;
  private string _sFromMail;
  private string _sToMail;
  private string _sSubject;
  private string _sContent;
  private string _sCC;
  private string _sCCO;
  private string[] _ArrAdjuntos;
  private string[] _ArrImages;
  private bool _bIsBodyHtml;
  private MailPriority _Priority;
  /// <summary>
  /// The override does nothing; SendMail disposes its own SmtpClient and MailMessage.
  /// </summary>
  protected override void LiberarRecursos() {}
  protected string m_sHostName
  {
   get { return _sHostName; }
   set { _sHostName = value; }
  }

  protected int m_nPort
  {
   get { return _nPort; }
   set { _nPort = value; }
  }

  protected string m_sLogin
  {
   get { return _sLogin; }
   set { _sLogin = value; }
  }

  protected string m_sPassword
  {
   get { return _sPassword; }
   set { _sPassword = value; }
  }


  public string m_sFromName
  {
   get { return _sFromName; }
   set { _sFromName = value; }
  }

  public string m_sFromMail
  {
   get { return _sFromMail; }
   set { _sFromMail = value; }
  }

  public string m_sToMail
  {
   get { return _sToMail; }
   set { _sToMail = value; }
  }

  public string m_sSubject
  {
   get { return _sSubject; }
   set { _sSubject = value; }
  }

  public string m_sContent
  {
   get { return _sContent; }
   set { _sContent = value; }
  }

  public string m_sCC
  {
   get { return _sCC; }
   set { _sCC = value; }
  }

  public string m_sCCO
  {
   get { return _sCCO; }
   set { _sCCO = value; }
  }

  public string[] m_ArrAdjuntos
  {
   get { return _ArrAdjuntos; }
   set { _ArrAdjuntos = value; }
  }

  public string[] m_ArrImages
  {
   get { return _ArrImages; }
   set { _ArrImages = value; }
  }

  public bool m_bIsBodyHtml
  {
   get { return _bIsBodyHtml; }
   set { _bIsBodyHtml = value; }
  }

  public MailPriority m_Priority
  {
   get { return _Priority; }
   set { _Priority = value; }
  }

  /// <summary>
  /// Uses port 25, the standard SMTP port.
  /// </summary>
  public zaltevanSmtp(string szHostName, string szLogin, string szPassword) : this(szHostName,25,szLogin,szPassword)
  {
  }

  public zaltevanSmtp(string szHostName, int nPort, string szLogin, string szPassword)
  {
   // Login and password may be empty strings but not null; only the host must be non-empty.
   if (szHostName==null || szLogin==null || szPassword==null)
    throw new ArgumentNullException();

   if (szHostName=="")
    throw new ArgumentException("zaltevanSmtp - zaltevanSmtp("+szHostName+", "+szLogin+", ****)","szHostName");

   m_sHostName=szHostName;
   m_sLogin=szLogin;
   m_sPassword=szPassword;
   m_nPort = nPort;
   // New objects default to an HTML body and normal priority.
   m_bIsBodyHtml = true;
   m_Priority = MailPriority.Normal;

   Debug(String.Format("Creado objeto zaltevanSmtp [ {0} ]",this));
  }

  public override string ToString()
  {
   return String.Format("sHostName = {0} : sLogin = {1} : sPassword = {2}", m_sHostName, m_sLogin, "****");
  }

  public bool SendMail()
  {
   bool bResult = false;
   MailMessage mail = null;
   SmtpClient smtp = null;
   try
   {
    // Only empty strings fail this test. In that case nothing is built or sent, and SendMail
    // returns false after the Warning.
    if (m_sFromMail!="" && m_sFromName!="" && m_sToMail!="" && m_sContent!="")
    {
     mail = new MailMessage();
     smtp = new SmtpClient();

     mail.From=new MailAddress(m_sFromMail,m_sFromName);
     // MailAddressCollection.Add(string) accepts several comma-separated addresses, so m_sToMail,
     // m_sCC and m_sCCO may each hold a list.
     mail.To.Add(m_sToMail);

     // CC and BCC are skipped only when null.
     if (m_sCC!=null)
     {
      mail.CC.Add(m_sCC);
     }	
	
     if (m_sCCO!=null)
     {
      mail.Bcc.Add(m_sCCO);
     }	
	
     mail.Subject = m_sSubject;

     // The HTML body goes only into an AlternateView, not into Body as well, so it is not sent
     // twice. Body is left empty, not null, so Mono sends the view with its images in its own part.
     if (m_bIsBodyHtml)
     {
      mail.Body = "";
      // No duplicar el contenido al enviar el mail
      AlternateView htmlView=null;
      LinkedResource img=null;
      try
      {
       htmlView = AlternateView.CreateAlternateViewFromString(m_sContent, Encoding.UTF8, "text/html");

       if (m_ArrImages!=null)
       {
        foreach (string szFile in m_ArrImages)
        {
         img = new LinkedResource(szFile);
         // The MIME subtype is the file extension, for example "logo.png" gives "image/png". The
         // Content-Id is the file name without its folder, which the HTML references as
         // cid:logo.png.
         img.ContentType=new System.Net.Mime.ContentType("image/" + szFile.Substring(szFile.LastIndexOf('.')+1));
         img.ContentId = System.IO.Path.GetFileName(szFile);
         htmlView.LinkedResources.Add(img);
        }	
       }
       mail.AlternateViews.Add(htmlView);
      }
      catch
      {
       // Disposes the image being built and the view, whose Dispose also releases images already
       // linked, then rethrows to the outer catch.
       if (img!=null)
        img.Dispose();
       if (htmlView!=null)
        htmlView.Dispose();
       throw;
      }
     }
     else
      mail.Body = m_sContent;

     mail.IsBodyHtml = m_bIsBodyHtml;
     mail.Priority=m_Priority;

     if (m_ArrAdjuntos!=null)
     {
      foreach (string szFile in m_ArrAdjuntos)
       mail.Attachments.Add(new Attachment(szFile));
     }	

     // Turned off before setting Credentials so the process account's credentials are not used.
     smtp.UseDefaultCredentials = false;
     smtp.Port = m_nPort;
     smtp.Host = m_sHostName;

     // Both login and password must be non-empty to authenticate; otherwise an empty
     // NetworkCredential is set.
     if (m_sLogin.Length>0 && m_sPassword.Length>0)
     {
      smtp.Credentials = new NetworkCredential(m_sLogin, m_sPassword);
     }
     else
      smtp.Credentials = new NetworkCredential();


     try
     {
      smtp.Send(mail);
      // Releases attachment and view streams right after sending; finally disposes the whole
      // message again.
      mail.Attachments.Dispose();
      mail.AlternateViews.Dispose();      
      bResult = true;
      Debug(String.Format("Envío de eMail completado. [ m_sFromMail = {0} : m_sFromName = {1} : m_sToMail = {2} : m_sContent = {3} ]", m_sFromMail, m_sFromName, m_sToMail, m_sContent));
     }
     catch(Exception e)
     {
      // Send errors are wrapped here and then wrapped again by the outer catch, so callers see two
      // zaltevanException layers.
      throw new zaltevanException("zaltevanSmtp - SendMail()",e);	
     }
    }
    else
     Warning(String.Format("Envío de eMail no completado. Faltan datos. [ m_sFromMail = {0} : m_sFromName = {1} : m_sToMail = {2} : m_sContent = {3} ]", m_sFromMail, m_sFromName, m_sToMail, m_sContent));
   }
   catch(Exception e)
   {
    throw new zaltevanException("zaltevanSmtp - SendMail()",e);	
   }
   finally
   {
    // Runs on success, on failure and on the empty-field path. In the last case smtp and mail are
    // still null and are skipped.
    if (smtp!=null)
     smtp.Dispose();     
    if (mail!=null)
     mail.Dispose();
   }     

   // True only when smtp.Send returned without throwing.
   return bResult;
  }
 }
}
