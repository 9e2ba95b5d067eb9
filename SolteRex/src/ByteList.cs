using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace SolteRex
{
    /// <summary>
    /// Буфер блока устройства: Add* дописывают поля в конец, Get* читают их по порядку с начала.
    /// Числа - little-endian, если не указано иное; строки - в кодировке прибора (cp1251).
    /// </summary>
    public class ByteList
    {
        private readonly List<byte> _list;
        private int _pos;       // позиция чтения

        public ByteList()
        {
            _list = new List<byte>();
        }

        public ByteList(byte[] buffer)
        {
            _list = new List<byte>(buffer);
        }

        public byte[] Buffer => _list.ToArray();

        //-----------------------------------------------------------------------------------
        public void AddByte8(byte value)
        {
            _list.Add(value);
        }

        public void AddByte16(ushort value, Endianess endianess = Endianess.Little)
        {
            var b = new byte[2];
            if (endianess == Endianess.Little) BinaryPrimitives.WriteUInt16LittleEndian(b, value);
            else BinaryPrimitives.WriteUInt16BigEndian(b, value);
            _list.AddRange(b);
        }

        public void AddByte32(uint value, Endianess endianess = Endianess.Little)
        {
            var b = new byte[4];
            if (endianess == Endianess.Little) BinaryPrimitives.WriteUInt32LittleEndian(b, value);
            else BinaryPrimitives.WriteUInt32BigEndian(b, value);
            _list.AddRange(b);
        }

        public void AddFloat(float value)
        {
            var b = new byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(b, value);
            _list.AddRange(b);
        }

        public void AddBuffer(byte[] buffer)
        {
            _list.AddRange(buffer);
        }

        /// <summary>
        /// Поле ровно size байт: лишнее отрезается, недостающее (и пустой буфер) - нули.
        /// </summary>
        public void AddBufferLimited(byte[] buffer, int size)
        {
            int n = Math.Min(buffer?.Length ?? 0, size);
            for (int i = 0; i < n; i++) _list.Add(buffer[i]);
            for (int i = n; i < size; i++) _list.Add(0);
        }

        /// <summary>Строка в поле size байт, дополненном нулями.</summary>
        public void AddString(string value, int size)
        {
            AddBufferLimited(Conv.DeviceEncoding.GetBytes(value ?? ""), size);
        }

        //-----------------------------------------------------------------------------------
        public byte GetByte8()
        {
            return _list[_pos++];
        }

        public ushort GetByte16(Endianess endianess = Endianess.Little)
        {
            var b = GetBuffer(2);
            return endianess == Endianess.Little ? BinaryPrimitives.ReadUInt16LittleEndian(b) : BinaryPrimitives.ReadUInt16BigEndian(b);
        }

        public uint GetByte32(Endianess endianess = Endianess.Little)
        {
            var b = GetBuffer(4);
            return endianess == Endianess.Little ? BinaryPrimitives.ReadUInt32LittleEndian(b) : BinaryPrimitives.ReadUInt32BigEndian(b);
        }

        public float GetFloat()
        {
            return BinaryPrimitives.ReadSingleLittleEndian(GetBuffer(4));
        }

        public byte[] GetBuffer(int size)
        {
            if (size == 0) size = _list.Count - _pos;   // 0 - все оставшиеся байты (хвост блока: подблок DVN, RubezhEx)
            var b = _list.GetRange(_pos, size).ToArray();
            _pos += size;
            return b;
        }

        /// <summary>
        /// Строка из поля size байт до первого нуля; encoding null - кодировка прибора.
        /// </summary>
        public string GetString(int size, Encoding encoding)
        {
            var b = GetBuffer(size);
            int n = Array.IndexOf(b, (byte)0);
            return (encoding ?? Conv.DeviceEncoding).GetString(b, 0, n < 0 ? size : n);
        }
    }
}
