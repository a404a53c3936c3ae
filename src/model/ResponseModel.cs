/*
 * Generic response envelope pairing an integer code and message with a typed data payload.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public class ResponseModel<T>
    {
        private int code;
        public int Code { get => code; set => code = value; }
        private T data;
        public T Data { get => data; set => data = value; }
        public String msg { set; get; }
    }
}
