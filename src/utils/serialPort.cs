/*
 * Talks to a device over one serial port that every instance shares through the static ComPort. On
 * first use, each public device method opens the port from the saved PortName with 8 data bits,
 * one stop bit and no parity. It then writes, reads, or writes and waits for a reply through the
 * private send helpers, which poll dataReceive. Whichever method opens the port fixes its baud
 * rate until deviceClose, because the others skip setup while the port is open. All exceptions are
 * swallowed and reported as null or as nothing.
 */
using System;
using System.IO.Ports;
using System.Threading;


namespace okulZili.utils
{
    class serialPort
    {
        private static SerialPort ComPort = new SerialPort();
        private Properties.Settings settings = Properties.Settings.Default;
        /// <summary>
        /// Per-instance poll count used only by sendData2Serial; while no data arrives, each count
        /// is one pass with at least 2 ms of sleep.
        /// </summary>
        private int timeout = 1000;

        /// <summary>
        /// Drains whatever is buffered right now without waiting, and returns an empty array when
        /// nothing is waiting.
        /// </summary>
        public byte[] dataReceive()
        {
            int count = ComPort.BytesToRead; //阅读接收空间中的字符任务 count 
            byte[] str = new byte[count];  //定义与所接受的串字符的数量相应的字符数组   
            ComPort.Read(str, 0, count); //做只读为接收的串口数据
            return str;
        }


       /// <summary>
       /// Changes only the wait of deviceWriteRead; the methods that take a timeout use their own
       /// argument.
       /// </summary>
       public void setTimeut(int t)
        {
            timeout = t;
        }
       /// <summary>
       /// Polls up to timeout times and returns as soon as any bytes arrive, so a reply split across
       /// reads can come back only partly. The array is always 1024 long whatever was received.
       /// Returns null if nothing arrives.
       /// </summary>
       private byte[] sendData2Serial(byte[] buf, int bufCount)
       {
           int i = timeout; //超时定时器
           byte[] readbuf;
           byte[] resbuf = new byte[1024];
           int readbufCount = 0;


           // Flushing first keeps stale bytes from an earlier exchange from being taken as the
           // reply.
           dataReceive(); //前清空端口读取buf区 
           ComPort.Write(buf, 0, bufCount);
           while (i-- > 0)//等待超时
           {

               Thread.Sleep(1); //等待读取串口数据
               readbuf = dataReceive();

               Array.Copy(readbuf, 0, resbuf, readbufCount, readbuf.Length);
               readbufCount = readbufCount + readbuf.Length;


               if (readbufCount > 0)//如果接收到数据就退出等待
                   return resbuf;
               Thread.Sleep(1);
           }
           return null;//超时退出
       }

       /// <summary>
       /// Once the first bytes arrive, it sleeps 1000 ms and appends one more read, so a longer
       /// reply can be gathered. Nothing is flushed before the write, so bytes already buffered are
       /// included. More than 1024 bytes in all makes Array.Copy throw.
       /// </summary>
       private byte[] sendData2Serial_timeout_ms(byte[] buf, int bufCount, int timeout_ms)
       {
           int i = timeout_ms; //超时定时器
           byte[] readbuf;
           byte[] resbuf = new byte[1024];
           int readbufCount = 0;

           ComPort.Write(buf, 0, bufCount);
           while (i-- > 0)//等待超时
           {
               Thread.Sleep(1); //等待读取串口数据
               readbuf = dataReceive();
               Array.Copy(readbuf, 0, resbuf, readbufCount, readbuf.Length);
               readbufCount = readbufCount + readbuf.Length;
               if (readbufCount > 0)//如果接收到数据就退出等待
               {
                   Thread.Sleep(1000);
                   readbuf = dataReceive();
                   Array.Copy(readbuf, 0, resbuf, readbufCount, readbuf.Length);
                   readbufCount = readbufCount + readbuf.Length;
                   return resbuf;
               }
           }
           return null;//超时退出
       }

       /// <summary>
       /// Works like sendData2Serial_timeout_ms, but waits 5000 ms after the first bytes arrive.
       /// </summary>
       private byte[] sendData2Serial_timeout_for_10_sec(byte[] buf, int bufCount,int timeout_ms)
       {
           int i = timeout_ms; //超时定时器
           byte[] readbuf;
           byte[] resbuf = new byte[1024];
           int readbufCount = 0;

           ComPort.Write(buf, 0, bufCount);
           while (i-- > 0)//等待超时
           {
               Thread.Sleep(1); //等待读取串口数据
               readbuf = dataReceive();
               Array.Copy(readbuf, 0, resbuf, readbufCount, readbuf.Length);
               readbufCount = readbufCount + readbuf.Length;
               if (readbufCount > 0)//如果接收到数据就退出等待
               {
                   Thread.Sleep(5000);
                   readbuf = dataReceive();
                   Array.Copy(readbuf, 0, resbuf, readbufCount, readbuf.Length);
                   readbufCount = readbufCount + readbuf.Length;
                   return resbuf;
               }
           }
           return null;//超时退出
       }


        // Write and Read Serial
        public byte[] deviceWriteRead(byte[] wrData, int length)
        {

            try
            {
            	if(!ComPort.IsOpen)
            	{
	            	ComPort.RtsEnable=false;
					ComPort.DtrEnable=false;
		        
					ComPort.PortName=settings.PortName;
					// This method opens the port at 1000000 baud while the others use 115200, so
					// the rate depends on which method runs first after the port is closed.
					ComPort.BaudRate = 1000000;
					ComPort.DataBits=8;
					ComPort.StopBits=(StopBits)Enum.Parse(typeof(StopBits), "1");
					ComPort.Parity = (Parity) Enum.Parse(typeof (Parity), "None");
					ComPort.Open();
	            	// Records in the application settings that the port is open; deviceClose does
	            	// not clear it.
	            	settings.PortOpened=true;
            	}
                
                // Null means no byte arrived within the poll count, or the port failed to open or
                // to write.
                return sendData2Serial(wrData, length);
            }
            catch
            {
            }
            return null;
        }

        // Write and Read Serial with timeout
        public byte[] deviceWriteRead_timeout(byte[] wrData, int length, int timeout_ms)
        {

            try
            {
                if (!ComPort.IsOpen)
                {
                    ComPort.RtsEnable = false;
                    ComPort.DtrEnable = false;

                    ComPort.PortName = settings.PortName;
                    ComPort.BaudRate = 115200;
                    ComPort.DataBits = 8;
                    ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "1");
                    ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), "None");
                    ComPort.Open();
                    settings.PortOpened = true;
                }

                // Waits up to timeout_ms polls for the first bytes, then 1000 ms more.
                return sendData2Serial_timeout_ms(wrData, length, timeout_ms);
            }
            catch
            {
            }
            return null;
        }

        // Write and Read Serial with timeout
        public byte[] deviceWriteRead_timeout_for_10_sec(byte[] wrData, int length, int timeout_ms)
        {

            try
            {
                if (!ComPort.IsOpen)
                {
                    ComPort.RtsEnable = false;
                    ComPort.DtrEnable = false;

                    ComPort.PortName = settings.PortName;
                    ComPort.BaudRate = 115200;
                    ComPort.DataBits = 8;
                    ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "1");
                    ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), "None");
                    ComPort.Open();
                    settings.PortOpened = true;
                }

                return sendData2Serial_timeout_for_10_sec(wrData, length,timeout_ms);
            }
            catch
            {
            }
            return null;
        }
        

        //Write Serial
        public void deviceWrite(byte[] wrData, int length)
        {
            try
            {
                if (!ComPort.IsOpen)
                {
                    ComPort.RtsEnable = false;
                    ComPort.DtrEnable = false;

                    ComPort.PortName = settings.PortName;
                    ComPort.BaudRate = 115200;
                    ComPort.DataBits = 8;
                    ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "1");
                    ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), "None");
                    ComPort.Open();
                    settings.PortOpened = true;
                }
                // The drain after the write discards whatever had arrived by then, including any
                // early part of a reply.
                ComPort.Write(wrData, 0, length);

                dataReceive();
            }
            catch
            {
            }
        }

        public byte[] deviceRead()
        {
            try
            {
                if (!ComPort.IsOpen)
                {
                    ComPort.RtsEnable = false;
                    ComPort.DtrEnable = false;

                    ComPort.PortName = settings.PortName;
                    ComPort.BaudRate = 115200;
                    ComPort.DataBits = 8;
                    ComPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), "1");
                    ComPort.Parity = (Parity)Enum.Parse(typeof(Parity), "None");
                    ComPort.Open();
                    settings.PortOpened = true;
                }

                // Returns only what is already buffered, often an empty array; null comes back
                // only on failure.
                return dataReceive();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// After closing, the next device call reopens the port and applies its own settings,
        /// including the baud rate.
        /// </summary>
        public void deviceClose()
        {
            ComPort.Close();
        }

    }
}
