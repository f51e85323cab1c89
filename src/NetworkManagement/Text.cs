/*
 * Static text and file helpers: appending lines, copying a file line by line, random strings and
 * random lines from a word list, CSV splitting, line counting, a ROT13 letter rotation and a
 * Triple DES pair whose key and IV travel in a separate key file. Each file helper opens and
 * closes its own streams per call, and Append and ReadWriteTxtLine pass any I/O exception on to
 * the caller.
 */
using System;
using System.Text;
using System.IO;

namespace NetworkManagement
{
    class Text
    {
        /// <summary>
        /// Rotates ASCII letters 13 places within their case and copies every other character
        /// unchanged, so applying it twice restores the text; 'a' (97) becomes 'n' (110) and 'N'
        /// (78) becomes 'A' (65).
        /// </summary>
        private static string ROT13Encode(string InputText)
        {
            //*-¬ Make text not human readable ¬-*\\
            string OutputText = "";
            for (int i = 0; i < InputText.Length; i++)
            {
                char Letter = Convert.ToChar(InputText.Substring(i,1));
                int Value = (int)Letter;
                if ((Value >= 97) && (Value <= 109))
                {
                    Value += 13;
                }
                else if ((Value >= 110) && (Value <= 122))
                {
                    Value -= 13;
                }
                else if ((Value >= 65) && (Value <= 77))
                {
                    Value += 13;
                }
                else if ((Value >= 78) && (Value <= 90))
                {
                    Value -= 13;
                }
                OutputText = OutputText + Convert.ToChar(Value);
            }
            return OutputText;
        }

        /// <summary>
        /// Opens SaveName in append mode, creating it if absent, writes one line with a newline and
        /// closes it again, so each call costs a full open and close.
        /// </summary>
        public static void Append(string line, string SaveName)
        {
            try
            {
                using (StreamWriter SW = new StreamWriter(SaveName, true))
                {
                    SW.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Appends every line of FileName to SaveName through Append, reopening SaveName once per
        /// line.
        /// </summary>
        public static void ReadWriteTxtLine(string SaveName, string FileName)
        {
            try
            {
                string line;
                using (StreamReader SR = new StreamReader(FileName))
                {
                    while ((line = SR.ReadLine()) != null)
                    {
                        Append(line, SaveName);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a string of size characters, each drawn uniformly from the 61 letters and digits
        /// below, which have no zero; size 0 gives an empty string.
        /// </summary>
        public static string GetRandomString(int size)
        {
            Random R = new Random();
            string Characters = "abcdefghijklmnopqrstuvwxzyABCDEFGHIJKLMNOPQRSTUVWXZY123456789";
            StringBuilder F = new StringBuilder();

            for (int i = 0; i < size; i++)
                F.Append(Characters.Substring(R.Next(0, Characters.Length), 1));

            return F.ToString();
        }

        public static string GetRandomWordFromList(string FileLocation)
        {
            if (FileLocation != "Cancel")
            {                
                StreamReader Read = new StreamReader(FileLocation);
                int Lines = CountLines(FileLocation);

                string[] LoadArray = new string[Lines];

                Random R = new Random();

                for (int i = 0; i < Lines; i++)
                {
                    LoadArray[i] = Read.ReadLine();
                }

                int Rand = R.Next(0, Lines);
                Read.Close();

                return LoadArray[Rand];
            }
            else  //Return error
            {
                return FileLocation;
            }
        }

        /// <summary>
        /// Splits line on commas into at most NumberOfFields parts, the last part keeping any
        /// further commas; "a,b,c" with 2 gives "a" and "b,c".
        /// </summary>
        public static string[] ReadCSVLine(string FileName, int NumberOfFields, string line)
        {
            string delimiter = ",";
            char[] delimiters = delimiter.ToCharArray();
            string[] TotalLine = null;

            TotalLine = line.Split(delimiters, NumberOfFields); //int of delimetered elements
            return TotalLine;
        }

        /// <summary>
        /// Reads the whole file once and returns how many lines ReadLine yields; a last line
        /// without a newline still counts.
        /// </summary>
        public static int CountLines(string FileLocation)
        {
            StreamReader Read = new StreamReader(FileLocation);

            int Count = 0;
            while (Read.ReadLine() != null)
            {
                Count++;
            }

            Read.Close();
            return Count;
        }

        /// <summary>
        /// Writes FileIn line by line through a Triple DES encryptor to SavePath using the
        /// provider's generated key and IV, then stores the raw key bytes followed by the IV in
        /// KeySavePath, which is the layout DecryptTextFile reads back.
        /// </summary>
        private static void EncryptTextFile(string FileIn, string SavePath, string KeySavePath)
        {
            //Method for encrypted text file creator
            //Open Save
            FileStream SaveData = File.Create(SavePath);

            //Crypto Setup
            System.Security.Cryptography.TripleDESCryptoServiceProvider Crypto = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            System.Security.Cryptography.CryptoStream Encrypt = new System.Security.Cryptography.CryptoStream(SaveData, Crypto.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            StreamWriter EncryptWriter = new StreamWriter(Encrypt);

            //Input
            string line;
            using (StreamReader SR = new StreamReader(FileIn))
            {
                while ((line = SR.ReadLine()) != null)
                {
                    EncryptWriter.WriteLine(line);
                }
            }

            EncryptWriter.Flush();
            // Closing the writer flushes the final padded block through the CryptoStream; without
            // it the encrypted output would be cut short.
            EncryptWriter.Close();

            //Plain Text Key Save
            FileStream KeyFile = File.Create(KeySavePath);
            BinaryWriter KeyInput = new BinaryWriter(KeyFile);
            KeyInput.Write(Crypto.Key);
            KeyInput.Write(Crypto.IV);
            KeyInput.Flush();
            KeyInput.Close();
        }

        /// <summary>
        /// Reads the 24-byte key and then the 8-byte IV in the order EncryptTextFile wrote them,
        /// decrypts FileIn and writes the whole plaintext to SavePath plus one extra newline. Any
        /// exception is swallowed and leaves no message.
        /// </summary>
        private static void DecryptTextFile(string KeyPath, string FileIn, string SavePath)
        {
            try
            {
                //Method for decrypted file output
                System.Security.Cryptography.TripleDESCryptoServiceProvider Crypto = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            
                //Read data from keyfile
                FileStream KeyFile = File.OpenRead(KeyPath);
                BinaryReader MyKeys = new BinaryReader(KeyFile);
                Crypto.Key = MyKeys.ReadBytes(24);
                Crypto.IV = MyKeys.ReadBytes(8);
                
                FileStream TextIn = File.OpenRead(FileIn);
                System.Security.Cryptography.CryptoStream Decrypt = new System.Security.Cryptography.CryptoStream(TextIn, Crypto.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read);
                
                StreamReader Input = new StreamReader(Decrypt);
            
                FileStream FileOut = File.Create(SavePath);
                StreamWriter PlainTextSave = new StreamWriter(FileOut);
                PlainTextSave.WriteLine(Input.ReadToEnd());
                PlainTextSave.Close();
                
                Input.Close();
            }
            catch
            {

            }
        }

    }
}
