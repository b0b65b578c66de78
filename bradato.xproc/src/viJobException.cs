/*
 * Defines an exception that carries a message and, optionally, the exception that caused it.
 */
using System;
namespace bradato.xproc { 
    public class viJobException : Exception {
        /// constructors
        public viJobException(string str) : base(str) {
        }
        public viJobException(string str, Exception exp) : base(str, exp) {
        }
    } //class
} //namespace
