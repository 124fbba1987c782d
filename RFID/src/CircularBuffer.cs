using System;
using RFID.Logging;

namespace RFID
{
    /// <summary>
    /// Class to handle Circular buffer
    /// </summary>
    class CircularBuffer
    {

        #region Constants

        private const byte STX = 0x02;
        private const byte ETX = 0x03;


        #endregion

      
        #region Fields

        private byte[] cBuffer;
        private int tail;
        private int head;
        private int startindex;
        private bool end;
        private bool start;


        #endregion




        #region Constructor

        /// <summary>
        /// Circular buffer constructor
        /// </summary>
        public CircularBuffer(int size)
        {
            cBuffer = new byte[size];
            
        }
        #endregion

        #region Properties

        /// <summary>
        /// Number of buffered bytes not yet read
        /// </summary>
        public int BufferedBytes
        {
            get
            {
                return (tail-head);
            }
        }

        #endregion
        

        /// <summary>
        /// Method to insert into circular buffer
        /// </summary>
        /// <param name="data"></param>
        public bool Insert(byte[] data)
        {
            // Catch for the size of buffer
            if (tail + data.Length >= cBuffer.Length)
                return false;
            Log.Write("Inserting data into ringbuffer", Log.LogType.Debug);
            for(int i =0; i<data.Length; i++)
            {
                cBuffer[tail] =  data[i];
                tail++;
            }
            Log.Write("Inserting data in ringbuffer successful", Log.LogType.Debug);
            return true;
        }

        /// <summary>
        /// Method to read a message from buffer and delete after reading is finished
        /// </summary>
        /// <param name="buffer">receives the message</param>
        /// <param name="buffersize">receives the size of the message</param>
        public bool ReadMessage( ref byte[] buffer, ref int buffersize)
        {

            // Clear flags
            startindex = 0;
            end = false;
            start = false;
            
            try
            {
                // Main lopp to search for preamble
                int i;
                // Scans from index 0 for as many bytes as the caller's buffer holds, so cBuffer
                // must be at least that long.
                for (i = 0; i < buffer.Length; i++)
                {
                    // Control to determine preamble exists
                    if (cBuffer[i] == STX && !start)
                    {
                        // Preamble determined set flag
                        start = true;

                        // Set variable to fix for headplacement.
                        startindex = i;

                        //Set head to start of block found
                        head = startindex;
                    }

                    // Case preamble has been determined, look for postcomble
                    if (start)
                    {
                        // Copy over array
                        buffer[i - startindex] = cBuffer[i];

                        // if End byte detectected we may have postcomble
                        if (cBuffer[i] == ETX)
                        {
                                // peak next to see if it is valid.
                                if(cBuffer[i+1] == STX || cBuffer[i+1] == 0x00 )
                                {
                                    // valid message, set size of buffer.
                                    buffersize = ((i + 1) - startindex);

                                    // set end flag
                                    end = true;

                                    // Break from main loop. Complete message read
                                    break;
                                }
                        }
                        // else nothing found.
                    }
                }

                // Anything beyond here is not normal.. should be flushed.
            
                if (end)
                {
                    try
                    {
                        // Shift closer to head for better handling. saves also time copying extra bytes.
                        if (head > 0)
                        {
                            // Moves the message found to index 0 so the next copy can drop it by
                            // its size.
                            Array.Copy(cBuffer, head, cBuffer, 0, cBuffer.Length - head);
                            tail = tail - head;
                            head = 0;
                        }
                        // Copy into top buffer

                        Array.Copy(cBuffer, buffersize, cBuffer, 0, cBuffer.Length - buffersize);
                    
                    }
                    //Catch for dodgy arithmatic
                    catch (Exception e)
                    {
                         throw new RFIDException("Buffer error, info: " + e.Message);
                    }

                    // Clear index
                    head = 0;
                    
                    // Clear tail slightly modified.
                    tail -= buffersize;
                    start = false;
                    end = false;

                    // return true, read completed.
                    return true;
                }
                // Flush buffer.
                else 
                {
                    // Never found full stx, inc etx.
                    if (i == buffer.Length && tail >= i)
                    {
                        // Flush entire buffer.
                        this.Clear();
                        head = 0;
                        tail = 0;
                        start = false;
                        end = false;
                        return false;
                    }

                    start = false;
                    end = false;
                    return false;
                }


            }
            // Catch for invalid main loop
            catch(Exception e)
            {
                throw new RFIDException("Exception thrown while reading message, info: " + e.Message);
            }
        }
                    
             
        /// <summary>
        /// Method clears the circular buffer/flushes
        /// </summary>
        public void Clear()
        {
            // Flush buffer, completly clearbuffer call, and reset circular buffer properties.
            Array.Clear(cBuffer, 0, cBuffer.Length);
            // Resetting head and tail after Array.Clear makes the buffer empty and all bytes zero,
            // which the end-marker look-ahead treats as the end.
            head = 0;
            tail = 0;
            start = false;
            end = false;
        }
    }
}
