using System;using UnityEngine;
namespace Ringworld.Core{
public struct DVec{public double X,Y,Z;public DVec(double x,double y,double z){X=x;Y=y;Z=z;}
 public static DVec operator+(DVec a,DVec b)=>new DVec(a.X+b.X,a.Y+b.Y,a.Z+b.Z);public static DVec operator-(DVec a,DVec b)=>new DVec(a.X-b.X,a.Y-b.Y,a.Z-b.Z);public static DVec operator-(DVec a)=>new DVec(-a.X,-a.Y,-a.Z);public static DVec operator*(DVec a,double f)=>new DVec(a.X*f,a.Y*f,a.Z*f);
 public DVec Unit=>this*(1/Math.Sqrt(Dot(this,this)));public static double Dot(DVec a,DVec b)=>a.X*b.X+a.Y*b.Y+a.Z*b.Z;public static DVec Cross(DVec a,DVec b)=>new DVec(a.Y*b.Z-a.Z*b.Y,a.Z*b.X-a.X*b.Z,a.X*b.Y-a.Y*b.X);}
public struct RingPoint{public double Along,Across;public RingPoint(double along,double across){Along=along;Across=across;}}
public sealed class RingParameters{public double Circumference,Width;public int Seed;}
/// <summary>The ring's frame: its axis, and the direction from the centre to along 0 before the ring turns.</summary>
public struct RingBasis{public DVec Axis,Zero;public RingBasis(DVec axis,DVec zero){Axis=axis;Zero=zero;}}
/// <summary>
/// The floor is the inside of a band of radius Circumference/2π about the axis; heights rise toward the axis and across runs
/// along it. Turning the ring by OrientationRadians rotates every point about the axis the way RotateAroundAxis does.
/// </summary>
public sealed class RingGeometry{public readonly RingParameters P;public RingBasis Basis=new RingBasis(new DVec(0,1,0),new DVec(1,0,0));public double OrientationRadians;public RingGeometry(RingParameters p){P=p;}
 double Radius=>P.Circumference/(2*Math.PI);DVec Side=>DVec.Cross(Basis.Axis,Basis.Zero);
 public DVec Position(double along,double across,double height){double t=along/Radius+OrientationRadians;return (Basis.Zero*Math.Cos(t)+Side*Math.Sin(t))*(Radius-height)+Basis.Axis*across;}
 public DVec Up(DVec point)=>-(point-Basis.Axis*DVec.Dot(point,Basis.Axis)).Unit;
 public RingPoint Coordinates(DVec point)=>new RingPoint(Wrap((Math.Atan2(DVec.Dot(point,Side),DVec.Dot(point,Basis.Zero))-OrientationRadians)*Radius),DVec.Dot(point,Basis.Axis));
 /// <summary>a−b taken the short way round the ring.</summary>
 public double AlongDistance(double a,double b){double d=Wrap(a-b);return d>P.Circumference/2?d-P.Circumference:d;}
 double Wrap(double along){double c=P.Circumference,w=along%c;return w<0?w+c:w;}
 public DVec RotateAroundAxis(DVec v,double angle){DVec k=Basis.Axis;return v*Math.Cos(angle)+DVec.Cross(k,v)*Math.Sin(angle)+k*(DVec.Dot(k,v)*(1-Math.Cos(angle)));}}
public static class ConvertVector{public static Vector3d Ksp(DVec v)=>new Vector3d(v.X,v.Y,v.Z);public static Vector3 Unity(DVec v)=>new Vector3((float)v.X,(float)v.Y,(float)v.Z);}}
