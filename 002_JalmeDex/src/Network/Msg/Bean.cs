using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Network.Msg
{
    public abstract class Bean
    {
        /// <summary>
        /// Serializes fields in a fixed order; read must consume the same order.
        /// </summary>
        public abstract bool write(ByteBuffer paramIoBuffer);

        /// <summary>
        /// 对象数据从io buffer读取。
        /// </summary>
        /// <param name="paramIoBuffer">用于存放内容的缓冲区</param>
        /// <returns>操作是否成功</returns>
        public abstract bool read(ByteBuffer paramIoBuffer);

        #region 基本类型写到字节缓冲区方法

        /// <summary>
        /// 将整型的数据写到数据缓冲中
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeInt(ByteBuffer buf, int value)
        {
            buf.WriteInt(value);
        }

        /// <summary>
        /// 将字符串的数据写到数据缓冲中
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeString(ByteBuffer buf, string value)
        {
            if (value == null)
            {
                buf.WriteInt(0);
                return;
            }
            // Encoded as UTF-8 so that readString, which decodes UTF-8, reads the same text back.
            byte[] data = Encoding.UTF8.GetBytes(value);
            // The byte count is written, not the character count. A null string is written as
            // length 0, the same as an empty one.
            buf.WriteInt(data.Count());
            buf.WriteBytes(data);
        }

        /// <summary>
        /// 将long的数据写到数据缓冲中
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeLong(ByteBuffer buf, long value)
        {
            buf.WriteLong(value);
        }

        /// <summary>
        /// 将javabean类型写到数据缓冲中
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeBean(ByteBuffer buf, Bean value)
        {
            value.write(buf);
        }

        /// <summary>
        /// 将short类型写到数据缓冲中
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeShort(ByteBuffer buf, int value)
        {
            buf.WriteShort((short)value);
        }

        /// <summary>
        /// 将short类型写到数据缓冲中
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeShort(ByteBuffer buf, short value)
        {
            buf.WriteShort(value);
        }

        /// <summary>
        /// 将字节写入到数据缓冲
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeByte(ByteBuffer buf, byte value)
        {
            buf.WriteByte(value);
        }

        /// <summary>
        /// 将字节数组写入到数据缓冲
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="value"></param>
        protected void writeBytes(ByteBuffer buf, byte[] value)
        {
            if (value == null)
            {
                buf.WriteInt(0);
                return;
            }
            buf.WriteInt(value.Length);
            buf.WriteBytes(value);
        }


        #endregion

        #region 基本类型从字节缓冲区读取方法


        /// <summary>
        /// 读取int
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected int readInt(ByteBuffer buf)
        {
            return buf.ReadInt();
        }

        /// <summary>
        /// 读取字符串
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected string readString(ByteBuffer buf)
        {
            return buf.ReadUTF8();
        }

        /// <summary>
        /// 读取long
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected long readLong(ByteBuffer buf)
        {
            return buf.ReadLong();
        }

        /// <summary>
        /// 读取javabean
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected Bean readBean(ByteBuffer buf, String className)
        {
            // className must be a full type name that Type.GetType can resolve, and the type needs
            // a public parameterless constructor.
            Bean o = (Bean)Activator.CreateInstance(Type.GetType(className));
            // The result of read is ignored, so a bean that failed to read is still returned.
            o.read(buf);
            return o;
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected short readShort(ByteBuffer buf)
        {
            return buf.ReadShort();
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected byte readByte(ByteBuffer buf)
        {
            return buf.ReadByte();
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="buf"></param>
        /// <returns>读取的值</returns>
        protected byte[] readBytes(ByteBuffer buf)
        {
            // Reads a 4-byte length prefix followed by that many raw bytes, matching writeBytes.
            int count = buf.ReadInt();
            // A negative length is rejected; a corrupt positive length reads until the buffer runs
            // out.
            if (count < 0)
            {
                throw new OverflowException("byte array length out of range: " + count);
            }
            if (count == 0)
            {
                return new byte[0];
            }
            List<byte> data = new List<byte>();
            for (int i = 0; i < count; i++)
            {
                data.Add(buf.ReadByte());
            }
            return data.ToArray();
        }
        #endregion

    }
}
