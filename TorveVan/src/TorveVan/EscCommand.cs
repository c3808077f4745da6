using System;
using System.Text;
using com.torvevan.inkstone;

namespace Torvevan
{
    /// <summary>
    /// 打印命令类
    /// </summary>
    public class EscCommand
    {
        /// <summary>
        /// 指令存放控件
        /// </summary>
        private System.Collections.ArrayList Command = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EscCommand()
        {
            Command = new System.Collections.ArrayList();
        }

        /// <summary>
        /// 获取指令
        /// </summary>
        /// <returns></returns>
        public System.Collections.ArrayList getCommand()
        {
            return Command;
        }

        /// <summary>
        /// 添加指令到控件
        /// </summary>
        /// <param name="array"></param>
        private void addArrayToCommand(byte[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                Command.Add(array[i]);
            }
        }

        /// <summary>
        /// 选择QR编码纠错等级
        /// 
        /// </summary>
        /// <param name="n">
        /// 48 << Level "L" << 7%
        /// 49 << Level "M" << 15%
        /// 50 << Level "Q" << 25%
        /// 51 << Level "H" << 30%
        /// </param>
        public void addSelectErrorCorrectionLevelForQRCode(byte n)
        {
            byte[] bytes = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x03 };
            bytes[7] = n;
            addArrayToCommand(bytes);
        }

        /// <summary>
        /// 选择QR编码模块大小
        /// 
        /// </summary>
        /// <param name="n">
        /// 1dot x 1dot << 1
        /// 2dot x 2dot << 2
        /// 3dot x 3dot << 3
        /// 4dot x 4dot << 4
        /// 5dot x 5dot << 5
        /// 6dot x 6dot << 6
        /// 7dot x 7dot << 7
        /// 8dot x 8dot << 8
        /// </param>
        public void addSelectSizeOfModuleForQRCode(byte n)
        {
            byte[] bytes = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, 0x03 };
            bytes[7] = n;
            addArrayToCommand(bytes);
        }

        /// <summary>
        /// 向打印机储存QR编码数据
        ///  
        /// </summary>
        /// <param name="content">UTF-8编码字符</param>
        public void addStoreQRCodeData(String content)
        {
            byte[] bytes = { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x31, 0x50, 0x30 };
            int length = System.Text.Encoding.GetEncoding("GB2312").GetByteCount(content);
            bytes[3] = (byte)((length + 3) % 256);
            bytes[4] = (byte)((length + 3) / 256);
            addArrayToCommand(bytes);
            addStrToCommand(content, length);
        }

        private void addStrToCommand(string str, int length)
        {
            byte[] bStr = null;
            if (!str.Equals(""))
            {
                try
                {
                    bStr = System.Text.Encoding.GetEncoding("GB2312").GetBytes(str);
                }
                catch (Exception e)
                {
                    throw e;
                }

                if (length > bStr.Length)
                {
                    length = bStr.Length;
                }
                for (int i = 0; i < length; i++)
                {
                    Command.Add(bStr[i]);
                }
            }
        }

        /// <summary>
        /// 打印存储在打印机中的QR编码
        /// </summary>
        public void addPrintQRCode()
        {
            byte[] bytes = {0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30};
            addArrayToCommand(bytes);
        }

        /// <summary>
        /// 将数组转换为原始类型
        /// </summary>
        /// <param name="array">数组</param>
        /// <returns>返回原始类型数组</returns> 
        public static byte[] toPrimitive(byte[] array)
        {
            if (array == null)
            {
                return null;
            }
            else if (array.Length == 0)
            {
                return new byte[0];
            }
            else
            {
                byte[] result = new byte[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    result[i] = array[i];
                }
                return result;
            }

        }
    }
}
