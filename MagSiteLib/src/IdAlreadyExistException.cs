/*
 * Exception for an item ID that is already taken. ItemList throws it when a draft is promoted onto
 * a date-time ID that already exists. It only forwards the four usual constructors to
 * ApplicationException.
 */
using System;
using System.Runtime.Serialization;

namespace MagSiteLib
{
	/// <summary>
	/// 指定されたIdは、既に存在する。アイテム作成時に指定した日付時刻が既に使用されている場合。
	/// </summary>
	[Serializable()]
	public class IdAlreadyExistException : ApplicationException
	{
		public IdAlreadyExistException() : base() {}
		public IdAlreadyExistException(string message) : base(message) {}
		protected IdAlreadyExistException(SerializationInfo info, StreamingContext context) : base (info, context) {}
		public IdAlreadyExistException(string message, Exception innerException) : base(message, innerException) {}
	}
}
