/*
 * An exception that carries a message and an error status, and stores both alongside the base
 * exception data when it is serialized.
 */
using System;

namespace BriveTix {

	[Serializable]
    public class tlException:Exception {
		protected string _message;
		protected _ErrorStatus _errCode;

		// deserialization constructor
		public tlException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) : base( info, context ) {
			_message = info.GetString( "_message" );
			_errCode = (_ErrorStatus)info.GetValue( "_errCode", typeof( _ErrorStatus ) );
		}

		/// <summary>
		/// Writes the same two keys that the deserialization constructor reads, so renaming a key
		/// on only one side breaks round-tripping.
		/// </summary>
		public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context ) {
			base.GetObjectData( info, context );
			info.AddValue( "_message", _message );
			info.AddValue( "_errCode", _errCode );
		}

		public tlException(string msg, _ErrorStatus errCode) :  base (msg) {
            _message = msg;
            _errCode = errCode;
        }

        /// <summary>
        /// This is a method, separate from the inherited Message property, and it returns the text
        /// given to the constructor.
        /// </summary>
        public string Message() {
            return _message;
        }
        public _ErrorStatus ErrorCode() {
            return _errCode;
        }
    }
   

		
}
