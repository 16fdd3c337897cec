using System;

namespace AuroraLaser.Coherent.Arm
{
    public enum CmdType
    {
        Read, Write, Unknown
    }

    public struct sNodeInfo
    {
        /// <summary>
        /// Field meanings hold only by convention; -1 marks an unknown state, so zero cannot be
        /// read as "not set".
        /// </summary>
        public int nExist;          //노드 존재여부 (Exsist : 1, NonExist : 0 , Unknown : -1)
        public string strNodeName;          //노드명
        public string strDisplayNodeName;          //표시용 노드명
        public string strKey;               //인스텍스용 키값
        public int nNodeType;       //inode : 0, boolean : 1, double : 2, string : 3, 
                                    // dword : 4, word :5, byte: 6, bit : 7 , qword : 8 , file : 10, unkown : -1, nodata : 11
        public int IsCallBack;      //callback 여부(ICallBack Interface를 상속 받은 객체 여부 0,1 Unknown : -1)
        public int priority;        //Node우선 순위
        public int nDigit;          //소수점 자리수
        public int nKey;            //노드명을 반환하기 위한 키값
        public int nSettingValue;   //Default : 0, ValueOnly : 1 , Set value and tmp file : 2

        /// <summary>
        /// Only the return field matching the node type carries a result; the others keep whatever
        /// value they last held.
        /// </summary>
        public int nRet;            //Integer 쓰기 및 읽기 함수 반환값
        public long lRet;           //Long 쓰기 및 읽기 함수 반환값
        public ushort n16Ret;            //Unsigned word 쓰기 및 읽기 함수 반환값
        public uint n32Ret;             //Unsigned dword 쓰기 및 읽기 함수 반환값
        public ulong n64Ret;             //Unsigned qword 쓰기 및 읽기 함수 반환값
        public bool bRet;           //Boolean 쓰기 및 읽기 함수 반환값
        public double dRet;         //Double 쓰기 및 읽기 함수 반환값
        public string strRet;             //String 쓰기 및 읽기 함수 반환값
    };

    
}
