/*
 * Sends one mail message with a UTF-8 subject and body and any attachments, either through the
 * default configured client or through a named SMTP host.
 */
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;

namespace MagSiteLib
{
	public class MailSender
	{
		/// <summary>
		/// メールを送る。ホスト名が "*" ならサイトの既定の設定 (web.config の system.net/mailSettings) を使う。
		/// ピックアップフォルダへの配信なら、データフォルダの下のメールフォルダに .eml ファイルとして置く。
		/// </summary>
		public static void Send(string to, string from, string subject, string body, string smtpServerHostName, string[] attachedFiles)
		{
			using (MailMessage message = new MailMessage(from, to, subject, body))
			using (SmtpClient client = smtpServerHostName == "*" ? new SmtpClient() : new SmtpClient(smtpServerHostName)) {
				message.SubjectEncoding = Encoding.UTF8;
				// UTF8Encoding(false) writes no byte order mark into the body.
				message.BodyEncoding = new UTF8Encoding(false);
				// attachedFiles must not be null; each path is attached as a file.
				foreach (string path in attachedFiles)
					message.Attachments.Add(new Attachment(path));
				// Mono の SmtpClient は設定の deliveryMethod を読まないので、設定を直接見る
				SmtpSection settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
				// The pickup override applies only to "*"; a named host always sends over SMTP.
				if (smtpServerHostName == "*" && settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory) {
					client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
					client.PickupDirectoryLocation = FileLayout.GetMailPickupDirectoryName();
				}
				client.Send(message);
			}
		}
	}
}
